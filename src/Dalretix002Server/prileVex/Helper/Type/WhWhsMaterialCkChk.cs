/*
 * Defines values 2 and 3 only; a default 0 matches neither member.
 */
namespace prileVex.Helper
{
  enum WhWhsMaterialCkChk
  {
    WhWhsMaterialCkChk_ApprovalValid = 2,
    WhWhsMaterialCkChk_Valid = 3
  }
}
