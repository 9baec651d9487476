/*
 * Valid is 1 and Invalid is 2; a default of 0 is neither.
 */
namespace prileVex.Helper
{
  enum IsNegativeStockChk
  {
    IsNegativeStock_Valid = 1,
    IsNegativeStock_Invalid = 2
  }
}
