/*
 * Four status codes numbered 1 to 4; default value 0 names none.
 */
namespace prileVex.Helper
{
  enum PuCgChk
  {
    PuCgChk_Invalid = 1,
    PuCgChk_WaitForAudit  = 2,
    PuCgChk_IsTrading = 3,
    PuCgChk_EndOfTransaction = 4
  }
}
