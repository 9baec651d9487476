/*
 * Chooses the XTOrder implementation for a client string with a case-sensitive match: "Phone"
 * yields PhoneXTOrder, while "PC", null or any other value yields PcXTOrder.
 */
namespace prileVex.Order
{
    class XTOrderFactory
    {
        public static XTOrder CreateInstance(
            string pdClient)
        {
            XTOrder xtOrder = null;

            if (pdClient == "PC")
            {
                xtOrder = new PcXTOrder();
            }
            else if (pdClient == "Phone")
            {
                xtOrder = new PhoneXTOrder();
            }
            else
            {
                xtOrder = new PcXTOrder();
            }
            return xtOrder;
        }
    }
}
