using System.Web;
namespace prileVex.Fa
{
  /// <summary>
  /// 手机端--税票类
  /// </summary>
  class PhoneVat : Vat
  {
      
  }
  /// <summary>
  /// PC端--税票类
  /// </summary>
  class PcVat : Vat
  {
      

  }
}
