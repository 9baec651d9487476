/*
 * Picks the wage-structure implementation for a client kind. "Phone" gets PhoneSysWageStru, and
 * "PC" or any other value, including null, gets PcSysWageStru.
 */
namespace prileVex.Sys
{
    //工资结构工厂类
    class SysWageStruFactory
    {
        public static SysWageStru CreateInstance(string pdClient)
        {
            SysWageStru siInst;
            switch (pdClient)
            {
                case "PC":
                    siInst = new PcSysWageStru();
                    break;
                case "Phone":
                    siInst = new PhoneSysWageStru();
                    break;
                default:
                    siInst = new PcSysWageStru();
                    break;
            }
            return siInst;
        }
    }
}
