/*
 * Numbers four edit kinds 1 to 4; default value 0 names none.
 */
namespace prileVex.Helper
{
  public enum EditType
  {
    Add       = 1,
    Update    = 2,
    Delete    = 3,
    Mixture   = 4
  }
}
