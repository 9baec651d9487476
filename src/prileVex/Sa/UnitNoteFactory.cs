/*
 * Maps a client string to a UnitNote subtype: "Phone" gets PhoneUnitNote, while "PC", null and any
 * other value, compared case-sensitively, get PcUnitNote.
 */
namespace prileVex.Sa
{
    class UnitNoteFactory
    {
        public static UnitNote CreateInstance(string pdClient)
        {
            UnitNote unitNote = null;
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
            return (unitNote);


        }
    }
}
