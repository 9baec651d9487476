/*
 * Holds an object together with two reflected MethodInfo handles.
 */
using System.Reflection;

namespace prileVex.Helper
{
  public struct ReflectBuffer
  {
    public object factoryObj;
    public MethodInfo factoryMethod;
    public MethodInfo objMethod;
  }
}
