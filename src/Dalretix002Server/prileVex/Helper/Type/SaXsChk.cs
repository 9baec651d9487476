/*
 * Four codes numbered 1 to 4; default value 0 names none of them.
 */
namespace prileVex.Helper
{
  enum SaXsChk
  {
    SaXsChk_Invalid = 1,
    SaXsChk_WaitForAudit  = 2,
    SaXsChk_IsTrading = 3,
    SaXsChk_EndOfTransaction = 4
  }
}
