/*
 * Defines only values 2 and 3; a default of 0 matches neither.
 */
namespace prileVex.Helper
{
  enum WhWhsCgRkChk
  {
    WhWhsCgRkChk_ApprovalValid = 2,
    WhWhsCgRkChk_Valid = 3
  }
}
