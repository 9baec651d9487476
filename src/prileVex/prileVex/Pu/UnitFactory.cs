/*
 * Picks the Unit service by client string with a switch: "Phone" gives PhoneUnit, while "PC", null
 * and any other value fall to PcUnit.
 */
using System;

namespace prileVex.Pu
{
    class UnitFactory
    {
        public static Unit CreateInstance(String pdClient)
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
                default:
                    unit = new PcUnit();
                    break;
            }
            return unit;
        }
    }
}
