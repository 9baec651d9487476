/*
 * Defines only 2 and 3, internal to the assembly by default.
 */
namespace prileVex.Helper
{
  enum WhWhsXsCkChk
  {
    WhWhsXsCkChk_ApprovalValid = 2,
    WhWhsXsCkChk_Valid = 3
  }
}
