/*
 * Four status codes numbered 1 to 4; an unset 0 matches none.
 */
namespace prileVex.Helper
{
  enum PdPlanChk
  {
    PdPlanChk_Invalid = 1,
    PdPlanChk_WaitForAudit =2,
    PdPlanChk_NowProduce = 3,
    PdPlanChk_EndProduce = 4
  }
}
