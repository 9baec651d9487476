/*
 * Abstract XTOrder base deriving from BaseService and adding no members.
 */
namespace prileVex.Order
{
    abstract class XTOrder : BaseService
    {
    }


}
