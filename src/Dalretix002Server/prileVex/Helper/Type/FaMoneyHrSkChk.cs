/*
 * Defines only the values 2 and 3; an unset field's 0 matches neither.
 */
namespace prileVex.Helper
{
  enum FaMoneyHrSkChk
  {
    FaMoneyHrSkChk_ApprovalValid = 2,
    FaMoneyHrSkChk_Valid = 3
  }
}
