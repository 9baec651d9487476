/*
 * Only 2 and 3 are named, so 0 and 1 have no member.
 */
namespace prileVex.Helper
{
  enum WhWhsLadingCkChk
  {
    WhWhsLadingCkChk_ApprovalValid = 2,
    WhWhsLadingCkChk_Valid = 3
  }
}
