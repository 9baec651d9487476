/*
 * Two status codes, 2 and 3; an unset field's 0 matches neither.
 */
namespace prileVex.Helper
{
  enum WhWhsMaterialRkChk
  {
    WhWhsMaterialRkChk_ApprovalValid = 2,
    WhWhsMaterialRkChk_Valid = 3
  }
}
