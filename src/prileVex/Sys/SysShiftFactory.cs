/*
 * Maps a client name to a SysShift: "Phone" gives PhoneSysShift, and "PC" or any other value, null
 * included, gives PcSysShift.
 */
namespace prileVex.Sys
{
    class SysShiftFactory
    {
        public static SysShift CreateInstance(string pdClient)
        {
            SysShift me = null;

            switch (pdClient)
            {
                case "PC":
                    me = new PcSysShift();
                    break;
                case "Phone":
                    me = new PhoneSysShift();
                    break;
                default:
                    me = new PcSysShift();
                    break;
            }

            return me;
        }
    }
}
