/*
 * Picks the Sos service for a client type: "Phone" gets PhoneSos, and "PC" or any other value,
 * including null, gets PcSos.
 */
namespace prileVex.Hr
{
    class SosFactory
    {
        public static Sos  CreateInstance(string pdClient)
        {
            Sos sosService = null;
            // The match is exact and case-sensitive, so "phone" falls to the PcSos default.
            if (pdClient == "PC")
            {
                sosService = new PcSos();
                   
            }
            else if (pdClient == "Phone")
            {
                sosService = new PhoneSos();
   
            }
            else
            {
                sosService = new PcSos();
              
               
            }
            return sosService;

        }
    }
}
