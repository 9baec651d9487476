/*
 * Two codes, 2 and 3; a default of 0 matches neither member.
 */
namespace prileVex.Helper
{
  enum FaMoneyHrFkChk
  {
    FaMoneyHrFkChk_ApprovalValid = 2,
    FaMoneyHrFkChk_Valid = 3
  }
}
