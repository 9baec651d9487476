/*
 * Three codes numbered 1 to 3; an unset field's 0 names none.
 */
namespace prileVex.Helper
{
  enum PuUnitChk
  {
    PuUnitChk_Invalid = 1,
    PuUnitChk_ApprovalValid = 2,
    PuUnitChk_Valid = 3 
  }
  
}
