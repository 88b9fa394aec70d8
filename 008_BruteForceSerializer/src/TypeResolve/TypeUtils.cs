/*
 * Finds types by name, first through the runtime's default lookup and then through a list of
 * assemblies loaded from every .dll and .exe in the executing assembly's directory. The static
 * constructor builds that list through Initialize. SearchType rescans when a lookup fails while
 * the loaded flag is unset. Array types are built by searching for their CLR names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Linq;

namespace TypeResolve
{
    public static class TypeUtils
    {
        private static List<Assembly> currentAssemblies;
        /// <summary>
        /// Once true, LoadCurrentAssemblies returns the cached list without scanning the directory
        /// again.
        /// </summary>
        private static bool assembliesLoaded = false; 

        static TypeUtils()
        {
            Initialize();
        }

        /// <summary>
        /// Clears the flag so the directory is rescanned. The new list keeps the assemblies already
        /// loaded and adds any new files.
        /// </summary>
        public static void Initialize()
        {
            assembliesLoaded = false;
            currentAssemblies = LoadCurrentAssemblies().ToList();
        }

        public static IEnumerable<Assembly> CurrentAssemblies
        {
            get { return currentAssemblies; }
        }


        public static Type SearchType(string typeName)
        {
            // Type.GetType covers assembly-qualified names and types in the calling assembly or
            // core library. Only when it fails is the loaded list searched in order, and the first
            // assembly defining the name wins.
            Type typeFromName = Type.GetType(typeName);
            Type type = typeFromName ?? SearchTypeInAssemblies(typeName, currentAssemblies, "current assemblies");

            // The retry runs at most once per call, because LoadCurrentAssemblies sets the flag
            // before the recursive call.
            if (type == null && !assembliesLoaded)
            {
                currentAssemblies = LoadCurrentAssemblies().ToList();
                return SearchType(typeName);
            }
            else
                return type; 
        }


        private static Type SearchTypeInAssemblies(string typeName, IEnumerable<Assembly> assemblies, string listName)
        {
            Type result = null;
            foreach (Assembly assembly in assemblies)
            {
                result = assembly.GetType(typeName);
                if (result != null)
                {
                    break;
                }
            }
            return result;
        }


        public static IEnumerable<Assembly> LoadCurrentAssemblies()
        {
            if (assembliesLoaded)
                return currentAssemblies;

            var result = currentAssemblies != null ? currentAssemblies.ToList() : new List<Assembly>();
				string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            LoadAssembliesFromPath(dir, result);

            assembliesLoaded = true;

            return result;
        }

        private static void LoadAssembliesFromPath(string dir, List<Assembly> assemblies)
        {
            // Files that throw while loading are skipped, and assemblies already in the list are
            // not added twice.
            foreach (string path in Directory.GetFiles(dir, "*.dll").Concat(Directory.GetFiles(dir, "*.exe")))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(path);
                    if (!assemblies.Contains(assembly))
                    {
                        assemblies.Add(assembly);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds the CLR array name with rank minus one commas, e.g. System.Int32 with rank 3
        /// gives "System.Int32[,,]". Returns whatever SearchType finds for that name, which may be
        /// null.
        /// </summary>
        public static Type MakeArrayType(this Type type, int arrayRank)
        {
            var arrayName = new StringBuilder(type.FullName);
            arrayName.Append("[");
            for (int i = 1; i < arrayRank; ++i) arrayName.Append(",");
            arrayName.Append("]");
            return SearchType(arrayName.ToString());
        }

        public static Type MakeArrayType(this Type type)
        {
            return SearchType(type.FullName + "[]");
        }
    }
}
