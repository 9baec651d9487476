/*
 * Two codes, 2 and 3; a default of 0 matches neither member.
 */
namespace prileVex.Helper
{
  enum FaMoneyZzChk
  {
    FaMoneyZzChk_ApprovalValid = 2,
    FaMoneyZzChk_Valid = 3
  }
}
