/*
 * Three codes numbered 1 to 3; default value 0 names none of them.
 */
namespace prileVex.Helper
{
  enum HrStaffChk 
  {
    HrStaffChk_Invalid = 1,
    HrStaffChk_WaitForAudit = 2,
    HrStaffChk_Valid = 3
  }
}
