/*
 * Four codes from 1 to 4; an uninitialised 0 matches none of them.
 */
namespace prileVex.Helper
{
  enum PuCtChk
  {
    PuCtChk_Invalid = 1,
    PuCtChk_WaitForAudit = 2,
    PuCtChk_IsTrading = 3,
    PuCtChk_EndOfTransaction = 4
  }
}
