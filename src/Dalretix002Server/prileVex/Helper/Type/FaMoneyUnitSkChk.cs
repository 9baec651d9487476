/*
 * Only values 2 and 3 are named; 0 and 1 are not.
 */
namespace prileVex.Helper
{
  enum FaMoneyUnitSkChk
  {
    FaMoneyUnitSkChk_ApprovalValid = 2,
    FaMoneyUnitSkChk_Valid = 3
  }
}
