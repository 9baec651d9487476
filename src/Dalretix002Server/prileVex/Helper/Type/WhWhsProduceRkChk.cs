/*
 * Two codes, 2 and 3; default value 0 matches neither member.
 */
namespace prileVex.Helper
{
  enum WhWhsProduceRkChk
  {
    WhWhsProduceRkChk_ApprovalValid = 2,
    WhWhsProduceRkChk_Valid = 3
  }
}
