/*
 * Pairs a string key with a value of any type held as object.
 */
namespace prileVex.Helper
{
  public struct KeyValue
  {
    public string key;
    public object value;
  }
}
