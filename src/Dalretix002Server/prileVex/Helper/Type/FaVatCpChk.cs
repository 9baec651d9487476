/*
 * Defines only 2 and 3, so an uninitialised value of 0 matches neither.
 */
namespace prileVex.Helper
{
  enum FaVatCpChk
  {
    FaVatCpChk_ApprovalValid = 2,
    FaVatCpChk_Valid = 3
  }
}
