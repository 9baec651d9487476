/*
 * Abstract base for buy orders; it adds nothing beyond BaseService and a protected constructor.
 */
namespace prileVex.Order
{
    abstract class BuyOrder:BaseService
    {
        //构造器
        protected BuyOrder()
        {

        }
    }
}
