/*
 * Only values 2 and 3 are named; 0 and 1 are not.
 */
namespace prileVex.Helper
{
  enum WhWhsProduceCkChk
  {
    WhWhsProduceCkChk_ApprovalValid = 2,
    WhWhsProduceCkChk_Valid = 3
  }
}
