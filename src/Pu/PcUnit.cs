/*
 * Declares PcUnitNote, a concrete UnitNote adding nothing of its own.
 */
namespace prileVex.Pu
{
    class PcUnitNote:UnitNote
    {
    }
}
