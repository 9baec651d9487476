/*
 * Chooses the Wage service for a client type: "Phone" yields PhoneWage, and "PC", unknown values
 * and null yield PcWage.
 */
namespace prileVex.Hr
{
    class WageFactory
    {
        public static Wage CreateInstance(string pdClient)
        {
           
            Wage wageService = null;
            // The match is exact and case-sensitive.
            if (pdClient == "PC")
            {
                wageService = new PcWage();

            }
            else if (pdClient == "Phone")
            {
                wageService = new PhoneWage();

            }
            else
            {
                wageService = new PcWage();


            }
            return wageService;

        }
    }

}
