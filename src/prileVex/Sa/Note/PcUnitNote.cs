/*
 * Customer note handling for the PC client; it adds nothing to UnitNote.
 */
using System.Web;

namespace prileVex.Sa
{
    internal class PcUnitNote : UnitNote
    {
    }
}
