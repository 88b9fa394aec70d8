/*
 * Resolves type names given as strings. SearchType first tries Type.GetType, then each assembly
 * loaded in the AppDomain. On a miss it loads each dll and exe beside the executing assembly once,
 * merges them into the static list and retries. The list and the flag are static and shared by all
 * callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DIApi.Xml
{
    internal static class TypeUtils
    {
        private static List<Assembly> currentAssemblies;
        private static bool assembliesLoaded = false;
        
        static TypeUtils()
        {
            // A snapshot taken at type initialization; assemblies loaded afterwards are seen only
            // if the directory scan picks them up.
            currentAssemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
        }

        public static IEnumerable<Assembly> CurrentAssemblies
        {
            get
            {
                return currentAssemblies;
            }
        }

        public static Type SearchType(string typeName)
        {
            var type = Type.GetType(typeName);
            if (type == null)
            {
                foreach (var assembly in currentAssemblies)
                {
                    type = assembly.GetType(typeName);
                    if (type != null)
                        break;
                }
            }

            // The recursion ends because LoadCurrentAssemblies sets assembliesLoaded, so the
            // second pass returns its result even when it is null.
            if (type == null && !assembliesLoaded)
            {
                currentAssemblies = currentAssemblies.Union(LoadCurrentAssemblies()).ToList();
                return SearchType(typeName);
            }

            return type;
        }

        public static IEnumerable<Assembly> LoadCurrentAssemblies()
        {
            // After the one scan, returns the merged list instead of scanning again.
            if (assembliesLoaded)
                return currentAssemblies;

            var loadedAssemblies = new List<Assembly>();
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A file that cannot be loaded, such as a native DLL, is skipped by the empty catch.
            foreach(var file in Directory.GetFiles(directory, "*.dll").Concat(Directory.GetFiles(directory, "*.exe")))
            {
                try
                {
                    loadedAssemblies.Add(Assembly.LoadFrom(file));
                }
                catch (Exception)
                {
                }
            }
            assembliesLoaded = true;
            return loadedAssemblies;
        }
    }
}
