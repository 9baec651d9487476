/*
 * Four status codes from 1 to 4, internal to this assembly.
 */
namespace prileVex.Helper
{
  enum SaXtChk
  {
    SaXtChk_Invalid = 1,
    SaXtChk_WaitForAudit = 2,
    SaXtChk_IsTrading = 3,
    SaXtChk_EndOfTransaction = 4
  }
}
