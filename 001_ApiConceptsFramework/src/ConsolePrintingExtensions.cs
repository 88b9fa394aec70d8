/*
 * Builds one-line, human-readable signatures for reflection members and measured targets. The
 * MeasurableTarget overload prints the type and then dispatches on the member kind, passing the
 * printed type name as a prefix. Parameters print as the names of their types. Generic arguments
 * print as empty slots, so Dictionary`2 becomes Dictionary<,>.
 */
using System;
using System.Linq;
using ApiConceptsFramework.Contract;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ApiConceptsFramework
{
    public static class ConsolePrintingExtensions
    {
        /// <summary>
        /// A null member prints just the type. Methods whose return value is unused get a suffix.
        /// Any other member kind, such as an event, throws ArgumentException.
        /// </summary>
        public static string ToPrintableString(this MeasurableTarget target)
        {
            var typeString = target.Type.ToPrintableString();

            if (target.Member == null)
                return typeString;

            if (target.Member is ConstructorInfo)
                return ((ConstructorInfo)target.Member).ToPrintableString(typeString);

            if (target.Member is MethodInfo)
                return ((MethodInfo)target.Member).ToPrintableString(typeString) + (!target.ReturnedValueIsUsed ? " (return value not used)" : "");

            if (target.Member is FieldInfo)
                return ((FieldInfo)target.Member).ToPrintableString(typeString);

            if (target.Member is PropertyInfo)
                return ((PropertyInfo)target.Member).ToPrintableString(typeString);

            throw new ArgumentException("target.Member Type " + target.Member.GetType().Name + " is unknown", "target");
        }

        /// <summary>
        /// Example: List`1 prints as "List&lt;&gt;" and Func`2 as "Func&lt;,&gt;", because each
        /// generic argument is joined as an empty string. Non-generic types keep their reflection
        /// Name, such as Int32.
        /// </summary>
        public static string ToPrintableString(this Type type)
        {
            //Generic name mangling: The type name ends with `n where n is the number of type parameters.
            if (type.IsGenericType)
                return type.Name.Split('`')[0] + "<" + String.Join(",", type.GetGenericArguments().Select(t => "")) + ">";
            return type.Name;
        }

        public static string ToPrintableString(this ConstructorInfo info, string typename)
        {
            var result = typename + "(" + String.Join(",", info.GetParameters().Select(p => p.ToPrintableString())) + ")";
            // Attribute constructors print in brackets, e.g. "[ObsoleteAttribute(String)]", and
            // all others as an instantiation, e.g. "new Foo(Int32,String)".
            if (info.DeclaringType.IsSubclassOf(typeof(Attribute)))
                return "[" + result + "]";
            return "new " + result;
        }

        public static string ToPrintableString(this MethodInfo info, string typename)
        {
            // For extension methods the first (extended) parameter is skipped. Example:
            // Enumerable.Where with the Func overload prints as "Enumerable.Where<>(Func<,>)".
            var staticExtension = info.IsDefined(typeof(ExtensionAttribute), false);

            return typename + "." + info.Name + (info.IsGenericMethod ? "<" + String.Join(",", info.GetGenericArguments().Select(p => "")) + ">" : "") + "(" + String.Join(",", info.GetParameters().Skip(staticExtension ? 1 : 0).Select(p => p.ToPrintableString())) + ")";
        }

        public static string ToPrintableString(this PropertyInfo info, string typename)
        {
            // Indexers keep only their name and are marked, without listing index parameter types.
            return typename + "." + info.Name + (info.GetIndexParameters().Length > 0 ? " (indexer property)" : "");
        }

        public static string ToPrintableString(this FieldInfo info, string typename)
        {
            return typename + "." + info.Name;
        }

        public static string ToPrintableString(this ParameterInfo info)
        {
            return info.ParameterType.ToPrintableString();
        }
    }
}
