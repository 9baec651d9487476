/*
 * Two status codes, 2 and 3, internal to this assembly by default.
 */
namespace prileVex.Helper
{
  enum FaVatRpChk
  {
    FaVatRpChk_ApprovalValid = 2,
    FaVatRpChk_Valid = 3
  }
}
