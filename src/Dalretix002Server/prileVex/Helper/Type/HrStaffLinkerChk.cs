/*
 * Two status values, 2 and 3; an unset field's 0 matches neither.
 */
namespace prileVex.Helper
{
  enum HrStaffLinkerChk
  {
    HrStaffLinkerChk_ApprovalValid = 2,
    HrStaffLinkerChk_Valid = 3
  }
}
