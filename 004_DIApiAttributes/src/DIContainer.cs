/*
 * Builds a container on top of BaseContainer by scanning assemblies for classes carrying
 * BindingForAttribute. Each such class is registered as a binding from the attribute's bound type
 * to the class itself. Get and GetAll pass straight through to BaseContainer. BaseContainer is
 * given LoadInjectionDefinition as a callback, which chooses a type's constructor and collects its
 * Inject-marked constructor parameters and properties.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DIApi.Base;

namespace DIApi.Attributes
{
    public class DIContainer
    {
        private readonly BaseContainer baseContainer;

        public DIContainer()
        {
            // Passes LoadInjectionDefinition as a delegate, so the base container can call back
            // here with a type whose injection details it needs filled in.
            baseContainer = new BaseContainer(LoadInjectionDefinition);
        }

        public T Get<T>()
        {
            return Get<T>(null);
        }

        public T Get<T>(string name)
        {
            return (T) baseContainer.Get(typeof (T), name);
        }

        public IEnumerable<T> GetAll<T>()
        {
            return baseContainer.GetAll<T>();
        }

        public void LoadBindingsFromCurrentAssembly()
        {
            // GetCallingAssembly gives the assembly of the code that called this method, not this
            // library's own assembly.
            LoadBindingsFrom(Assembly.GetCallingAssembly());
        }

        public void LoadBindingsFromAllAvailableAssemblies()
        {
            // Scans the folder holding this library's assembly and drops framework assemblies
            // before loading bindings.
            LoadBindingsFrom(LoadCurrentAssemblies().Where(a => !IsFrameworkAssembly(a)).ToArray());
        }

        public void LoadBindingsFrom(params Assembly[] assemblies)
        {
            // Produces one (type, attribute) pair for each BindingForAttribute found on each type
            // in each assembly; passing true also picks up the attribute from base classes.
            var bindingTypes =
                from a in assemblies
                from t in a.GetTypes()
                from binding in t.GetCustomAttributes(typeof (BindingForAttribute), true).Select(attribute => new { Type = t, Binding = (BindingForAttribute) attribute })
                select binding;

            foreach (var bindingType in bindingTypes)
            {
                // The cast maps Scope to Base.Scope by underlying integer (Singleton 0, Thread 1,
                // Transient 2), not by member name.
                baseContainer.AddBinding(new Binding
                    {
                        From = bindingType.Binding.BoundType,
                        To = bindingType.Type,
                        Name = bindingType.Binding.Name,
                        Scope = (Base.Scope)bindingType.Binding.Scope
                    });
            }
        }

        private static IEnumerable<Assembly> LoadCurrentAssemblies()
        {
            var assemblies = new List<Assembly>();
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Both .dll and .exe files in that folder are tried.
            foreach (string file in Directory.GetFiles(dir, "*.dll").Concat(Directory.GetFiles(dir, "*.exe")))
            {
                try
                {
                    // Files that cannot be loaded as managed assemblies, such as native DLLs, are
                    // skipped silently.
                    assemblies.Add(Assembly.LoadFrom(file));
                }
                catch (System.Exception)
                {
                }
            }
            return assemblies;
        }

        private static bool IsFrameworkAssembly(Assembly assembly)
        {
            string name = assembly.ManifestModule.Name;
            // An assembly counts as framework only if it sits in the global assembly cache and its
            // manifest module name starts with mscorlib or "System.".
            return (name.StartsWith("mscorlib") || name.StartsWith("System."))
                   && assembly.GlobalAssemblyCache;
        }

        private void LoadInjectionDefinition(System.Type t)
        {
            // Fills a definition held by BaseContainer in place. The order matters because the
            // parameter bindings are read from the constructor chosen on the line before, and
            // ToList forces the lazy iterators to run now.
            InjectionDefinition injectionDefinition = baseContainer.GetOrCreateInjectionDefinition(t);
            injectionDefinition.Type = t;
            injectionDefinition.Ctor = GetInjectionCtor(t);
            injectionDefinition.CtorParameters = GetCtorParameterBindings(injectionDefinition.Ctor).ToList();
            injectionDefinition.Properties = GetPropertyBindings(t).ToList();
        }

        private ConstructorInfo GetInjectionCtor(System.Type t)
        {
            // A public constructor marked Inject wins, and if several are marked, the first one
            // GetConstructors returns is used. Otherwise BaseContainer picks the constructor with
            // the most parameters.
            ConstructorInfo ctor = t.GetConstructors().FirstOrDefault(c => c.GetCustomAttributes(typeof (InjectAttribute), true).Length > 0);
            if (ctor == null)
                ctor = baseContainer.GetCtorWithMostParameters(t);
            return ctor;
        }

        private IEnumerable<CtorParameterBinding> GetCtorParameterBindings(ConstructorInfo ctor)
        {
            // A null constructor yields no parameter bindings.
            if (ctor != null)
            {
                foreach (ParameterInfo parameterInfo in ctor.GetParameters())
                {
                    // Only parameters marked Inject get an entry. ToBinding is null when the
                    // attribute was used without a name.
                    var injectAttribute = parameterInfo.GetCustomAttributes(typeof(InjectAttribute), true).FirstOrDefault() as InjectAttribute;
                    if (injectAttribute != null)
                        yield return new CtorParameterBinding
                        {
                            From = parameterInfo.ParameterType,
                            ParamName = parameterInfo.Name
                            , ToBinding = injectAttribute.BindingName
                        };
                }
            }
        }

        private IEnumerable<PropertyBinding> GetPropertyBindings(System.Type t)
        {
            // Only public properties marked Inject are listed, and ToBinding is null for an
            // unnamed attribute.
            foreach(PropertyInfo propertyInfo in t.GetProperties())
            {
                var injectAttribute = propertyInfo.GetCustomAttributes(typeof(InjectAttribute), true).FirstOrDefault() as InjectAttribute;
                if (injectAttribute != null)
                    yield return new PropertyBinding
                    {
                        From = propertyInfo.PropertyType,
                        PropertyName = propertyInfo.Name
                        , ToBinding = injectAttribute.BindingName
                    };
            }
        }
    }
}
