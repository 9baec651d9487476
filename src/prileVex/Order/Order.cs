using System.Data.SqlClient;
/// <summary>
/// 订单业务逻辑类Order 的摘要说明
/// </summary>
namespace prileVex.Order
{
	/// <summary>
	/// Base for PcOrder and PhoneOrder, which OrderFactory chooses between by client name.
	/// </summary>
	abstract class Order : BaseService
	{
		protected Order()
		{
		}
	}
}
