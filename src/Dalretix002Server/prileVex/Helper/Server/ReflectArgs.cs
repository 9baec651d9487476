/*
 * Groups three strings naming a namespace, a class and a method.
 */
namespace prileVex.Helper
{
  public struct ReflectArgs
  {
    public string nameSpace;
    public string className;
    public string methodName;
  }
  
}
