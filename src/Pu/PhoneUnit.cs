/*
 * Declares PhoneUnitNote, a concrete UnitNote adding nothing of its own.
 */
namespace prileVex.Pu
{
    class PhoneUnitNote:UnitNote
    {
    }
}
