using System.Data.SqlClient;
/// <summary>
/// 订单业务逻辑类CTOrder 的摘要说明
/// </summary>
namespace prileVex.Order
{
	/// <summary>
	/// Base for the PC and Phone variants that CTOrderFactory chooses between by client name.
	/// </summary>
	abstract class CTOrder : BaseService
	{
		protected CTOrder()
		{
		}
	}
}
