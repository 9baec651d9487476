using System.Web;
namespace prileVex.Fa
{
  /// <summary>
  /// 手机端--货款类
  /// </summary>
  class PhoneMoney : Money
  {
      
  }
  /// <summary>
  /// PC端--货款类
  /// </summary>
  class PcMoney : Money
  {
      

  }
}
