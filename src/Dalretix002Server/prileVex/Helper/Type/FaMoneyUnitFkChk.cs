/*
 * Two status codes, 2 and 3, visible only within this assembly.
 */
namespace prileVex.Helper
{
  enum FaMoneyUnitFkChk
  {
    FaMoneyUnitFkChk_ApprovalValid = 2,
    FaMoneyUnitFkChk_Valid = 3
  }
}
