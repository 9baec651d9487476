/*
 * Customer note handling for the phone client; it adds nothing to UnitNote.
 */
using System.Web;

namespace prileVex.Sa
{
    internal class PhoneUnitNote:UnitNote
    {
    }
}
