/*
 * Three codes numbered 1 to 3; an unset 0 matches none of them.
 */
namespace prileVex.Helper
{
  enum WhItemChk
  {
    WhItemChk_Invalid = 1,
    WhItemChk_WaitForAudit = 2,
    WhItemChk_Valid = 3
  }
}
