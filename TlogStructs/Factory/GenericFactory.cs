/*
 * Finds, on first use, a concrete class implementing an interface named like T in the executing
 * assembly or one loaded from a path, and caches it as the factory that builds every later T.
 * Because static fields belong to each closed generic type, each T has its own lock, flag and
 * cached factory.
 */
using System;
using System.Reflection;
using TlogStructs.Data;

namespace TlogStructs.Factory
{
    public class GenericFactory <T> where T : class
    {
        #region private static members

        private static object padlock = new object();
        private static bool isInitialized = false;
        private static IGenericFactory<T> sFactoryInstance = null;

        #endregion

        #region private methods

        private static void Initialize(string path = null)
        {
            Assembly assm;
            if (string.IsNullOrEmpty(path)) assm = Assembly.GetExecutingAssembly();
            else assm = Assembly.LoadFrom(path);

            var types = assm.GetTypes();
            foreach (var type in types)
            {
                if (!type.IsClass || type.IsInterface || type.IsAbstract) continue;
                // Matched by simple interface name only; the first matching class in GetTypes
                // order wins.
                var interfaceType = type.GetInterface(typeof(T).Name);
                if (interfaceType == null) continue;

                var factory = (IGenericFactory<T>)Activator.CreateInstance(type);
                if (factory == null) continue;

                sFactoryInstance = factory;
                return;
            }
        }

        #endregion

        #region public methods

        public static T CreateInstance(string path = null)
        {
            lock (padlock)
            {
                if (!isInitialized)
                {
                    Initialize(path);
                    // Set even when nothing matched, so the search never repeats and a path only
                    // counts on the very first call; null is then returned every time.
                    isInitialized = true;
                }
            }

            return sFactoryInstance != null ? sFactoryInstance.CreateInstance() : default(T);
        }

        #endregion
    }
}
