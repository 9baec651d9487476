/*
 * Four codes from 1 to 4, internal to the assembly by default.
 */
namespace prileVex.Helper
{
  enum PdProcessChk
  {
    PdProcessChk_Invalid = 1,
    PdProcessChk_WaitForAudit = 2,
    PdProcessChk_NowProduce = 3,
    PdProcessChk_EndProduce = 4
  }
}
