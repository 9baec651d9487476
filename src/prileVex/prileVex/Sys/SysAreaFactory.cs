/*
 * Picks the SysArea implementation for a client type, falling back to the PC version.
 */
namespace prileVex.Sys
{
    class SysAreaFactory
    {
        public static SysArea CreateInstance(string pdClient)        
        {
            SysArea sd=null;

            switch (pdClient)
            {
                case "PC":
                    sd=new PcSysArea();
                    break;
                case "Phone":
                    sd=new PhoneSysArea();
                    break;
                // Unknown values, and null, get the PC implementation.
                default:
                    sd=new PcSysArea();
                    break;

            }
            return sd;
        }
    }
}
