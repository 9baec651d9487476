/*
 * Maps a client name to an Att implementation: only the exact string "Phone" yields PhoneAtt,
 * while "PC", null or any other value yields PcAtt.
 */
namespace prileVex.Hr
{
    internal class AttFactory
    {
        public static Att CreateInstance(string pdClient)
        {
            Att att= null;
            if (pdClient == "PC")
            {
                att = new PcAtt();
            }
            else if (pdClient == "Phone")
            {
                att = new PhoneAtt();
            }
            else
            {
                att = new PcAtt();
            }
            return att;
        }
    }
}
