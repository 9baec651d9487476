/*
 * Two status values, 2 and 3; an uninitialised 0 is neither.
 */
namespace prileVex.Helper
{
  enum WhWhsXtRkChk
  {
    WhWhsXtRkChk_ApprovalValid = 2,
    WhWhsXtRkChk_Valid = 3
  }
}
