/*
 * Picks an Accept implementation from the client string: exactly "Phone" yields PhoneAccept, while
 * "PC" and any other value, null included, yield PcAccept.
 */
namespace prileVex.Pd
{
    class AcceptFactory
    {

        public static Accept CreateInstance(string pdClient)
        {
            Accept accept = null;
            if (pdClient == "PC")
            {
                accept = new PcAccept();
            }
            else if (pdClient == "Phone")
            {
                accept = new PhoneAccept();
            }
            else // 用pc代替
            {
                accept = new PcAccept();
            }
            return accept;
        }



    }
}
