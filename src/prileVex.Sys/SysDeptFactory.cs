/*
 * Picks the depot service subclass for a client type: "Phone" gets the phone variant, while "PC"
 * and any other value, null included, get the PC variant.
 */
namespace prileVex.Sys
{
    class SysDeptFactory
    {
        public static SysDept CreateInstance(string pdClient)
        {
            SysDept me = null;

            switch (pdClient)
            {
                case "PC":
                    me = new PcSysDept();
                    break;
                case "Phone":
                    me = new PhoneSysDept();
                    break;
                default:
                    me = new PcSysDept();
                    break;
            }

            return me;
        }
    }
}
