/*
 * Two codes, 2 and 3, visible only inside this assembly by default.
 */
namespace prileVex.Helper
{
  enum WhWhsLadingRkChk
  {
    WhWhsLadingRkChk_ApprovalValid = 2,
    WhWhsLadingRkChk_Valid = 3
  }
}
