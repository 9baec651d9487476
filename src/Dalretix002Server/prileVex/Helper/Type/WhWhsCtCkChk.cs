/*
 * Two status codes, 2 and 3; an uninitialised 0 is neither.
 */
namespace prileVex.Helper
{
  enum WhWhsCtCkChk
  {
    WhWhsCtCkChk_ApprovalValid = 2,
    WhWhsCtCkChk_Valid = 3
  }
}
