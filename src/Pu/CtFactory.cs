/*
 * Maps a client name to a Ct object: "Phone" yields PhoneCt, while "PC", any other string and null
 * all yield PcCt.
 */
namespace prileVex.Pu
{
    class CtFactory
    {
        public static Ct CreateInstance(string pdClient)
        {
            Ct ct = null; 
            if(pdClient=="PC")
            {
                ct = new PcCt();
            }else if (pdClient == "Phone")
            {
                ct = new PhoneCt();
            }
            else
            {
                ct = new PcCt();
            }

            return ct;
        }
     
    }
}
