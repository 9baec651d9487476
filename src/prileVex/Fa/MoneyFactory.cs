/*
 * Maps a client string to a Money implementation: "Phone" gives PhoneMoney, while "PC", null or
 * any other value gives PcMoney.
 */
namespace prileVex.Fa
{
    class MoneyFactory
    {
        public static Money CreateInstance(
           string pdClient)
        {
            Money money = null;

            switch (pdClient)
            {
                case "PC":
                    money = new PcMoney();
                    break;
                case "Phone":
                    money = new PhoneMoney();
                    break;
                default:
                    money = new PcMoney();
                    break;
            }
            return money;
        }
    }
}
