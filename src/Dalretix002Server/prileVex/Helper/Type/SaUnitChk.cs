/*
 * Three status values from 1 to 3; default value 0 matches none.
 */
namespace prileVex.Helper
{
  enum SaUnitChk
  {
    SaUnitChk_Invalid = 1,
    SaUnitChk_ApprovalValid = 2,
    SaUnitChk_Valid = 3
  }
}
