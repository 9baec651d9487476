/*
 * Picks the ExtraOut implementation for a client string: "Phone" yields PhoneExtraOut, while "PC"
 * and any other value yield PcExtraOut.
 */
namespace prileVex.Hr
{

    class ExtraOutFactory
    {
        public static ExtraOut CreateInstance(string pdClient)
        {
            ExtraOut eout = null;
            if (pdClient == "PC") eout = new PcExtraOut();
            else if (pdClient == "Phone") eout = new PhoneExtraOut();
            else eout = new PcExtraOut(); // 默认为PC
            return eout;
        }
    }
}
