/*
 * Finds types by name across the assemblies of the application's deployment parts, keeping them in
 * a static list. LoadCurrentAssemblies loads each part's assembly from its resource stream on the
 * UI dispatcher and sets a flag that makes later calls return the cached list. SearchType tries
 * Type.GetType, then each cached assembly, and on a miss while the flag is clear it reloads the
 * list once and retries.
 */
namespace TypeResolve
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Threading;

    public static class TypeUtils
    {
        private static List<Assembly> currentAssemblies;
        private static bool assembliesLoaded = false;

        static TypeUtils()
        {
            Initialize();
        }

        public static void Initialize()
        {
            currentAssemblies = LoadCurrentAssemblies().ToList();
            // Loading sets the flag, so clearing it here lets the next failed SearchType reload
            // the parts one more time.
            assembliesLoaded = false;
        }

        public static IEnumerable<Assembly> CurrentAssemblies
        {
            get { return currentAssemblies; }
        }

        public static Type SearchType(string typeName)
        {
            Type type = Type.GetType(typeName);

            if (type == null)
            {
                foreach (Assembly assembly in currentAssemblies)
                {
                    type = assembly.GetType(typeName);
                    if (type != null)
                        break;
                }
            }

            // The reload sets assembliesLoaded, so the recursive call returns its result without
            // reloading again.
            if (type == null && !assembliesLoaded)
            {
                currentAssemblies = LoadCurrentAssemblies().ToList();
                return SearchType(typeName);
            }
            else
                return type;
        }

        public static IEnumerable<Assembly> LoadCurrentAssemblies()
        {
            List<Assembly> assemblies = new List<Assembly>();
            if (assembliesLoaded)
                return currentAssemblies;
            UIInvokeSync(
                   () =>
                   {
                       foreach (AssemblyPart asmPart in Deployment.Current.Parts)
                       {
                           System.Windows.Resources.StreamResourceInfo sri = System.Windows.Application.GetResourceStream(new Uri(asmPart.Source, UriKind.Relative));
                           Assembly asm = new AssemblyPart().Load(sri.Stream);
                           sri.Stream.Close();
                           assemblies.Add(asm);
                       }
                   }
            );
            assembliesLoaded = true;
            return assemblies;
        }

        /// <summary>
        /// Blocks until the action has run on the dispatcher thread. When already on that thread it
        /// runs the action directly, because waiting there for the queued action would block the
        /// very thread that has to run it.
        /// </summary>
        private static void UIInvokeSync(Action a)
        {
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                a();
                return;
            }
            ManualResetEvent e = new ManualResetEvent(false);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                a();
                e.Set();
            });
            e.WaitOne();
            e.Close();
        }
    }
}
