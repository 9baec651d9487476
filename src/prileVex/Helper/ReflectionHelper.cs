/*
 * Sends a request identifier to a service method found by reflection. The lookup table is loaded
 * once from reflectionInit.txt into _reflectDic. ExcuteService then resolves the named factory
 * class in this assembly, calls the factory's CreateInstance with the request's pdClient to get a
 * service object, and invokes the configured method on that object with the raw request XML. The
 * factory object and both MethodInfo values are cached per identifier in _reflectObjectDic, whose
 * lock also guards the one-time load. CreateInstance<T> separately builds an object by type name
 * from a named assembly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System;

namespace prileVex.Helper
{
    static class ReflectionHelper
    {
        /// <summary>
        /// .dll的Assembly
        /// </summary>
        private static readonly Assembly Ass = Assembly.GetExecutingAssembly();

        /// <summary>
        /// Maps each request identifier to its namespace, class and method names. It is filled by
        /// Init and read by ExcuteService.
        /// </summary>
        private static Dictionary<string, ReflectArgs> _reflectDic;
        /// <summary>
        /// Holds, per identifier, the factory instance and the two MethodInfo values, so later
        /// calls skip the type lookups. The service object itself is not cached.
        /// </summary>
        private static Dictionary<string, ReflectBuffer> _reflectObjectDic = new Dictionary<string, ReflectBuffer>();

        private static void Init()
        {
            // The non-empty check makes the file load happen only once. Callers hold the
            // _reflectObjectDic lock so that two threads cannot load it at the same time.
            if (_reflectDic != null && _reflectDic.Count > 0)
            {
                return;
            }

            if (_reflectDic == null)
            {
                _reflectDic = new Dictionary<string, ReflectArgs>();
            }
            StreamReader sr = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reflectionInit.txt"), Encoding.Default);
            string reflectionXml = sr.ReadToEnd();
            sr.Close();
            // After spaces and line breaks are removed, the file is read as entries separated by
            // ';', each shaped like iden:namespace|class|method.
            reflectionXml = reflectionXml.Replace(" ", "").Replace("\r\n", "");
            string[] firstSplic = reflectionXml.Split(';');
            for (int i = 0; i < firstSplic.Count(); i++)
            {
                string[] fistClass = firstSplic[i].Split(':');
                // Every segment must contain a ':' and at least three '|' parts, or indexing
                // throws. An empty segment after a trailing ';' fails this way too.
                string[] secondClass = fistClass[1].Split('|');

                ReflectArgs reflectArgs = new ReflectArgs
                {
                    nameSpace = secondClass[0],
                    className = secondClass[1],
                    methodName = secondClass[2]
                };
                // Dictionary.Add throws if the same identifier appears twice in the file.
                _reflectDic.Add(fistClass[0], reflectArgs);
            }
        }

        /// <summary>
        /// 创建反射并执行
        /// </summary>
        public static Object ExcuteService(string iden, string requestXml)
        {
            // An unknown identifier returns this empty Response.
            Object response = new Response();
            lock (_reflectObjectDic) Init();
            // The root element is renamed to Request so the XML deserializes no matter what root
            // name the caller used. Only pdClient is taken from it here.
            Request request = Serializer<Request>.DeserializeFromXml(XMLHelper.ReplaceRootName(requestXml, "Request"));
            if (_reflectDic.Keys.Contains(iden))
            {
                FileHelper.WriteFile("iden;  " + iden + "  pdClient:  " + request.pdClient + " reqquestXml:" + requestXml);
                ReflectBuffer cachedBuffer;
                bool isCached;
                lock (_reflectObjectDic) isCached = _reflectObjectDic.TryGetValue(iden, out cachedBuffer);
                if (isCached)
                {
                    ReflectBuffer reflectBuffer = cachedBuffer;
                    object factoryObj = reflectBuffer.factoryObj;
                    MethodInfo factoryMethod = reflectBuffer.factoryMethod;
                    MethodInfo ObjMethod = reflectBuffer.objMethod;
                    Object[] sValue = { request.pdClient };
                    // The factory is called on every request, so each call gets a service object
                    // built for that request's pdClient.
                    Object obj = factoryMethod.Invoke(factoryObj, sValue);
                    Object[] requestValue = { requestXml };
                    response = ObjMethod.Invoke(obj, requestValue);
                }
                else
                {
                    FileHelper.WriteFile("have finded " + iden);
                    ReflectArgs reflectArgs = _reflectDic[iden];
                    // The factory type name is the class name with "Factory" appended. It needs a
                    // parameterless constructor and a CreateInstance method that takes the
                    // pdClient value.
                    Type type = Ass.GetType(reflectArgs.nameSpace + "." + reflectArgs.className + "Factory");
                    Type t = Ass.GetType(reflectArgs.nameSpace + "." + reflectArgs.className);
                    object tempObj = Activator.CreateInstance(type);
                    MethodInfo factoryMethod = type.GetMethod("CreateInstance");
                    // GetMethod by name alone throws AmbiguousMatchException if the service class
                    // overloads that method name.
                    MethodInfo method = t.GetMethod(reflectArgs.methodName);
                    Object[] sValue = { request.pdClient };
                    object obj = factoryMethod.Invoke(tempObj, sValue);
                    Object[] requestValue = { requestXml };
                    response = method.Invoke(obj, requestValue);
                    ReflectBuffer reflectBuffer = new ReflectBuffer
                    {
                        factoryObj = tempObj,
                        factoryMethod = factoryMethod,
                        objMethod = method
                    };
                    // Two threads that both miss the cache each build an entry. The later
                    // assignment replaces the earlier one, and both entries are equivalent.
                    lock (_reflectObjectDic) _reflectObjectDic[iden] = reflectBuffer;
                }
            }
            else
            {
                lock (_reflectObjectDic) _reflectObjectDic.Remove(iden);
                FileHelper.WriteFile("not contains " + iden);
            }
            return response;
        }

        /// <summary>
        /// Loads the assembly by name and creates the type through its parameterless constructor. A
        /// failed load, an unknown type or a failed cast all return default(T) instead of throwing.
        /// </summary>
        public static T CreateInstance<T>(string assemblyName, string nameSpace, string className)
        {
            try
            {
                var fullName = nameSpace + "." + className;
                return (T)Assembly.Load(assemblyName).CreateInstance(fullName);
            }
            catch
            {
                return default(T);
            }
        }
    }
}
