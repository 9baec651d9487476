/*
 * Here Valid is 1 and Invalid is 2, unlike enums where Invalid is 1.
 */
namespace prileVex.Helper
{
  enum IsExtraOutAfterExtraInChk
  {
    IsExtraOutAfterExtraIn_Valid = 1,
    IsExtraOutAfterExtraIn_Invalid  = 2
  }
  
}
