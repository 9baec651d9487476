/*
 * Four codes from 1 to 4; default value 0 names none of them.
 */
namespace prileVex.Helper
{
  enum PdOemChk
  {
    PdOemChk_Invalid = 1,
    PdOemChk_WaitForAudit = 2,
    PdOemChk_NowProduce = 3,
    PdOemChk_EndProduce = 4
  }
}
