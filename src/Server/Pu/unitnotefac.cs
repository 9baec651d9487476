/*
 * Maps a client name to a UnitNote: "Phone" gets PhoneUnitNote, while "PC" and any other value,
 * null included, get PcUnitNote.
 */
namespace prileVex.Pu
{
    class UnitNoteFactory
    {
        //在这里创建UnitNote对象。
        public static UnitNote CreateInstance(string pdClient)
        {
            UnitNote unitNote = null;
            // The comparison is exact and case-sensitive, so "phone" falls to the PC default.
            if (pdClient == "PC")
            {
                unitNote = new PcUnitNote();
            }
            else if (pdClient == "Phone")
            {
                unitNote = new PhoneUnitNote();
            }
            else
            {
                unitNote = new PcUnitNote();
            }
            return unitNote;
        }
    }
}
