/*
 * Maps a client-type string to an account object: "Phone" gets a PhoneSysAccount, while "PC", null
 * and every other value fall back to a PcSysAccount.
 */
namespace prileVex.Sys
{
    class SysAccountFactory
    {
        /// 创建用户的实例
        public static SysAccount CreateInstance(string pdClient)
        {

            SysAccount sa = null;
            switch (pdClient)
            {
                case "PC":
                    sa = new PcSysAccount();
                    break;
                case "Phone":
                    sa = new PhoneSysAccount();
                    break;
                default:
                    sa = new PcSysAccount();
                    break;
            }
            return sa;
        }
    }
}
