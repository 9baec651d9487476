/*
 * Turns a client-type string into a matching Unit subclass, using PcUnit whenever the string is
 * anything other than "Phone".
 */
using prileVex.Helper;
namespace prileVex.Sa
{
    class UnitFactory
    {
        /// <summary>
        /// 建立单位实例
        /// </summary>
        /// <param name="pdClient">系统类型 PC,Phone</param>
        /// <returns>单位类</returns>
        public static Unit CreateInstance(string pdClient)
        {
            Unit unit = null;

            switch (pdClient)
            {
                case "PC":
                    unit = new PcUnit();
                    break;
                case "Phone":
                    unit = new PhoneUnit();
                    break;
                // Matching is case-sensitive, so "phone", null or an empty string all end up here
                // and produce a PcUnit.
                default:
                    unit = new PcUnit();
                    break;
            }

            return unit;
        }
    }
}
