/*
 * Builds an ExtraIn for a client kind: Phone gets PhoneExtraIn, while PC and every other value,
 * null included, get PcExtraIn.
 */
namespace prileVex.Hr
{
    class ExtraInFactory
    {
        public static  ExtraIn CreateInstance(string pdClient)
        {
            ExtraIn extraIn = null;

            if (pdClient == "PC")
            {

                extraIn = new PcExtraIn();
            }
            else if (pdClient == "Phone")
            {
                extraIn = new PhoneExtraIn();
            }
            else 
            {
                extraIn = new PcExtraIn();


            }

            return extraIn;
            



        }


    }
}
