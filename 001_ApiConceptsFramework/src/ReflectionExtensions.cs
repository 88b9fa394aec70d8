/*
 * Collects the members of a measured type that count toward complexity. These are its public
 * instance or static members, minus constructors, special-name methods such as accessors and
 * operators, and anything declared on Object, plus the extension methods that would apply to it.
 * Extension methods are found by scanning the target's referenced assemblies together with a fixed
 * set of framework assemblies, and each scan result is cached in a static dictionary. A candidate
 * applies when its namespace is imported, is the global namespace, or encloses the type's
 * namespace. Its first parameter must also accept the type, either by assignability or through a
 * matching open generic definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApiConceptsFramework.Contract;
using System.Data;

namespace ApiConceptsFramework
{
    public static class ReflectionExtensions
    {
        public static IEnumerable<MemberInfo> GetMembersForComplexityCalculation(this MeasurableTarget target, bool staticMembers)
        {
            // FlattenHierarchy only changes static lookups; inherited public instance members are
            // returned without it.
            BindingFlags flags = BindingFlags.Public | BindingFlags.FlattenHierarchy | (staticMembers ? BindingFlags.Static : BindingFlags.Instance);
            return Enumerable.Concat(target.Type.GetMembers(flags).Where(m => !(m is ConstructorInfo) && !(m is MethodInfo && ((MethodInfo)m).IsSpecialName ) && !(m.DeclaringType == typeof(Object)) ) , target.GetExtensionMethods());
        }



        /// <summary>
        /// A property counts as static when its getter is static, or, when it has no getter, its
        /// setter; non-public accessors are included. Events and other member kinds throw.
        /// </summary>
        public static bool IsStatic(this MemberInfo member)
        {
            if (member is MethodInfo)
                return ((MethodInfo)member).IsStatic;
            if (member is FieldInfo)
                return ((FieldInfo)member).IsStatic;
            if (member is PropertyInfo)
                return (((PropertyInfo)member).GetGetMethod(true) ?? ((PropertyInfo)member).GetSetMethod(true)).IsStatic;
            throw new ArgumentException("Unkown MemberInfo Type " + member.GetType());
        }

        public static bool IsExtensionMethod(this MemberInfo member)
        {
            return member.IsDefined(typeof(System.Runtime.CompilerServices.ExtensionAttribute), false);
        }
        class ExtensionMethod
        {
            public MemberInfo Method { get; set; }
            public Type ExtendedType { get; set; }
            public string NameSpace { get; set; }
        }
        /// <summary>
        /// These assemblies are always scanned in addition to the target's own references.
        /// </summary>
        private static readonly System.Reflection.Assembly[] DefaultAssemblies = new[] {typeof(int).Assembly,//mscorlib
                                                                                       typeof(System.Uri).Assembly, //System
                                                                                       typeof(System.Linq.Enumerable).Assembly,//System.Core
                                                                                       typeof(System.Data.DataRow).Assembly,//system.data
                                                                                       typeof(System.Data.DataRowComparer).Assembly,//system.data.extensions
                                                                                       typeof(System.Xml.XmlNode).Assembly,//system.xml
                                                                                       typeof(System.Xml.Linq.XAttribute).Assembly};//system.xml.linq
        /// <summary>
        /// Maps a comma-joined list of referenced assembly full names to the extension methods
        /// found in those assemblies plus the defaults.
        /// </summary>
        private static readonly Dictionary<string, List<ExtensionMethod>> ExtensionMethods = new Dictionary<string, List<ExtensionMethod>>();
        private static IEnumerable<ExtensionMethod> GetOrCreateListOfAllExtensionMethods(List<System.Reflection.Assembly> assemblies)
        {
            if (assemblies == null)
                assemblies = new List<Assembly>();
            // The key keeps the list's order, so the same assemblies given in another order are
            // scanned and cached again. A null list is treated as empty, so only the default
            // assemblies are scanned.
            string key = string.Join(",", assemblies.Select(a => a.FullName));//in order to keep the keys for dictionary limited we use the combined full names of all assemblies as key
            List<ExtensionMethod> methods;
            if (!ExtensionMethods.TryGetValue(key, out methods))
            {
                // The default assemblies are appended after the caller's, and the result is reused
                // on later calls with the same key.
                methods = CreateListOfAllExtensionMethods(assemblies.Concat(DefaultAssemblies));
                ExtensionMethods.Add(key, methods);
            }
            return methods;
        }

        private static List<ExtensionMethod> CreateListOfAllExtensionMethods(IEnumerable<System.Reflection.Assembly> assemblies)
        {
            // Only public types without public constructors are searched, which static classes
            // satisfy. The first parameter's type is kept as the extended type.
            var query =
                from a in assemblies
                from t in a.GetTypes()
                where t.IsPublic && t.GetConstructors().Length == 0
                from m in t.GetMethods(BindingFlags.Public | BindingFlags.Static)
                where m.IsStatic && IsExtensionMethod(m)
                select new ExtensionMethod { Method = m, ExtendedType = m.GetParameters()[0].ParameterType, NameSpace = t.Namespace };
            return query.ToList();
        }

        public static IEnumerable<MemberInfo> GetExtensionMethods(this MeasurableTarget target)
        {
            var allExtensionMethods = GetOrCreateListOfAllExtensionMethods(target.ReferencedAssemblies);
            // For a type in namespace A.B.C, an extension in A.B matches because "A.B.C." starts
            // with "A.B."; the added dots stop A.Bx from matching A.B.
            return from m in allExtensionMethods
                   where ((target.CurrentUsings != null && target.CurrentUsings.Contains(m.NameSpace)) || m.NameSpace == null || (target.Type.Namespace != null && (target.Type.Namespace + ".").StartsWith(m.NameSpace + ".")))
                       && (m.ExtendedType.IsAssignableFrom(target.Type) || IsGenericTypeDefAndInheritedOrImplementedBy(m.ExtendedType, target.Type))
                   select m.Method;
        }

        /// <summary>
        /// Yields base classes nearest first and stops before Object; interfaces are not included.
        /// </summary>
        public static IEnumerable<Type> GetBaseTypes(this Type type)
        {
            while ((type = type.BaseType) != null && type != typeof(object))
            {
                yield return type;
            }
        }

        public static bool IsGenericTypeDefAndInheritedOrImplementedBy(this Type genericTypeDef, Type type)
        {
            // Only generic types whose first argument is an open parameter qualify, such as
            // IEnumerable<T> from a this IEnumerable<T> parameter. A closed IEnumerable<int> is
            // left to IsAssignableFrom.
            if (!genericTypeDef.IsGenericType || !genericTypeDef.GetGenericArguments()[0].IsGenericParameter)
                return false;
            
            genericTypeDef = genericTypeDef.GetGenericTypeDefinition();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericTypeDef)
                return true;
            // A struct cannot derive from a generic class, so for value types only an interface
            // definition can still match.
            if (type.IsValueType && !genericTypeDef.IsInterface)
                return false;
            // Interface definitions are searched among all implemented interfaces, and class
            // definitions along the base-class chain.
            var hasGenericTypeDefAsBaseOrInterface =  genericTypeDef.IsInterface ? type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericTypeDef)
                                                                                : type.GetBaseTypes().Any(t => t.IsGenericType && t.GetGenericTypeDefinition() == genericTypeDef);
            return hasGenericTypeDefAsBaseOrInterface;
                                          
        }
    }
}
