/*
 * Returns a PhoneDriver for "Phone", and a PcDriver for "PC" or any other value, null included.
 */
namespace prileVex.Unit
{
    class DriverFactory
    {
        public static Driver CreateInstance(string pdClient)
        {
            Driver newVue = null;
            if (pdClient == "PC") newVue = new PcDriver();
            else if (pdClient == "Phone") newVue = new PhoneDriver();
            else newVue = new PcDriver();

            return newVue;
        }
    }
}
