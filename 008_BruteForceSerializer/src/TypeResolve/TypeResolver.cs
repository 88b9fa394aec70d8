/*
 * Maps CLR types to compact name strings and back, so type names can be stored as text. Two
 * dictionaries cache each direction and are seeded with short aliases such as "int" and "List`1".
 * TypeToString builds names for arrays, generics and nested types recursively. Resolve parses
 * those names back, falling back to TypeUtils to find plain names in loaded assemblies. For array
 * instances the name can also carry the array lengths, which Resolve returns separately. Each
 * cache is guarded by a lock on itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace TypeResolve
{
    public static class TypeResolver
    {
        /// <summary>
        /// nameCache maps types to names and typeCache maps names to types. Once added, an entry is
        /// reused by every later call.
        /// </summary>
        private static readonly Dictionary<Type, string> nameCache = new Dictionary<Type, string>();
        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>
        /// Short aliases for common types. Generic definitions keep the CLR arity suffix, e.g.
        /// "List`1", because the resolver rebuilds generic names with that suffix before looking
        /// them up.
        /// </summary>
        internal static readonly Dictionary<string, Type> predefinedMappings = new Dictionary<string, Type>
        {
            {"string", typeof (string)},
            {"int", typeof (int)},
            {"byte", typeof (byte)},
            {"short", typeof (short)},
            {"long", typeof (long)},
            {"bool", typeof (bool)},
            {"Guid", typeof (Guid)},
            {"List`1", typeof (List<>)},
            {"Dictionary`2", typeof (Dictionary<,>)},
            {"DictionaryEntry", typeof (DictionaryEntry)},
            {"Type", typeof(Type)},
        };

        /// <summary>
        /// Seeds both caches from the aliases, so these short names take precedence over the longer
        /// names that ConvertTypeToString would otherwise build.
        /// </summary>
        static TypeResolver()
        {
            foreach (KeyValuePair<string, Type> entry in predefinedMappings)
            {
                nameCache.Add(entry.Value, entry.Key);
                typeCache.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Registers a custom alias in both directions, replacing any existing entry for that type
        /// or name. Names already cached for composite types, such as an array of this type, keep
        /// their earlier form.
        /// </summary>
        public static void AddTypeMapping(Type type, string name)
        {
            lock (nameCache)
                nameCache[type] = name;
            lock (typeCache)
                typeCache[name] = type;
        }

        public static string TypeToString(Type type)
        {
            return TypeToString(type, null);
        }

        public static string TypeToString(Type type, object arrayInstance)
        {
            string typeString = ConvertTypeToString(type);
            // When an array instance is given, each dimension's length is appended after "=". For
            // example, a 2 by 3 int[,] gives "int[2]=2,3", and Resolve splits the lengths back
            // off.
            if (type.IsArray && arrayInstance != null)
            {
                var array = (Array) arrayInstance;
                for (int i = 0; i < array.Rank; i++)
                {
                    typeString += i == 0 ? "=" : ",";
                    typeString += array.GetLength(i);
                }
            }

            return typeString;
        }

        private static string ConvertTypeToString(Type type)
        {
            // The lock is re-entrant for the same thread, so the recursive calls below for
            // element, argument and declaring types can take it again.
            lock (nameCache)
            {
                if (nameCache.ContainsKey(type))
                    return nameCache[type];

                var stringBuilder = new StringBuilder("");

                // An array becomes its element name plus its rank in brackets, e.g. int[] gives
                // "int[1]" and string[,] gives "string[2]".
                if(type.IsArray)
                {
                    stringBuilder.Append(ConvertTypeToString(type.GetElementType()));
                    stringBuilder.Append("[");
                    stringBuilder.Append(type.GetArrayRank());
                    stringBuilder.Append("]");
                }
                else if(type.IsGenericType)
                {
                    // A generic type nested in another type is written as the declaring type's
                    // name, "+", its CLR name with arity suffix, then its arguments, e.g.
                    // "Ns.Outer+Inner`1<int>".
                    if (type.ReflectedType != null)
                    {
                        stringBuilder.Append(ConvertTypeToString(type.ReflectedType));
                        stringBuilder.Append("+");
                        stringBuilder.Append(type.Name);
                        stringBuilder.Append("<");
                        stringBuilder.Append(string.Join(",", type.GetGenericArguments().Select(t => ConvertTypeToString(t)).ToArray()));
                        stringBuilder.Append(">");
                    }
                    else
                        if (type.IsGenericTypeDefinition)
                        {
                            stringBuilder.Append(type.Namespace);
                            stringBuilder.Append(".");
                            stringBuilder.Append(type.Name);
                        }
                        else
                        {
                            // Closed generics drop the last two characters of the definition's
                            // name, which are the arity suffix, and append the arguments.
                            // List<int> gives "List`1", trimmed to "List", then "List<int>".
                            var genericName = ConvertTypeToString(type.GetGenericTypeDefinition());
                            stringBuilder.Append(genericName.Substring(0, genericName.Length - 2));
                            stringBuilder.Append("<");
                            stringBuilder.Append(string.Join(",", type.GetGenericArguments().Select(t => ConvertTypeToString(t)).ToArray()));
                            stringBuilder.Append(">");
                        }
                }
                else
                {
                    // Other nested types use the declaring type's name, "+" and Name, matching the
                    // CLR form for nested names; top-level types use FullName.
                    if (type.ReflectedType != null)
                    {
                        stringBuilder.Append(ConvertTypeToString(type.ReflectedType));
                        stringBuilder.Append("+");
                        stringBuilder.Append(type.Name);
                    }
                    else
                        stringBuilder.Append(type.FullName);
                }

                string str = stringBuilder.ToString();
                nameCache.Add(type, str);
                return str;
            }
        }

        public static Type Resolve(string typeName)
        {
            int[] arrayDimensions;
            return Resolve(typeName, out arrayDimensions);
        }

        public static Type Resolve(string typeName, out int[] arrayDimensions)
        {
            // A "]=" marks lengths appended by TypeToString. For example, "int[2]=2,3" becomes the
            // type name "int[2]" with arrayDimensions [2,3]. Without the marker, arrayDimensions
            // stays null.
            var arrayTypeConstructed = typeName.IndexOf("]=") > -1;
            arrayDimensions = null;

            if (arrayTypeConstructed)
            {
                string[] formats = typeName.Split(new[] { "]=" }, StringSplitOptions.None);
                
                typeName = formats[0] + "]";
                string[] dimensions = formats[1].Split(',');
                arrayDimensions = dimensions.Select(s => int.Parse(s)).ToArray();
            }

            return ConvertStringToType(typeName); 
        }

        private static Type ConvertStringToType(string typeName)
        {
            lock (typeCache)
            {
                // Uses the same re-entrant locking as ConvertTypeToString. Each result, including
                // those built during recursion, is cached under its exact input string.
                if (typeCache.ContainsKey(typeName))
                    return typeCache[typeName];

                Type type = null;
                bool isArray = typeName.EndsWith("]");
                bool isGeneric = typeName.EndsWith(">");

                // The name ends in "[n]". The last three characters are stripped to get the
                // element name, and the digit before "]" is the rank. For example, "string[2]"
                // resolves string and builds a rank-2 array type.
                if (isArray)
                {
                    Type elementType = ConvertStringToType(typeName.Substring(0, typeName.Length - 3));
                    char c = typeName[typeName.Length - 2];
                    int arrayRank = int.Parse(c.ToString());
                    type = arrayRank > 1 ? TypeUtils.MakeArrayType(elementType, arrayRank) : TypeUtils.MakeArrayType(elementType);
                }
                else if (isGeneric)
                {
                    // Splits "Base<args>" at the first '<'. The argument text drops the final '>'
                    // and is then split at top-level commas.
                    var firstBracketPosition = typeName.IndexOf('<');
                    var baseTypeName = typeName.Substring(0, firstBracketPosition);

                    var remainingString = typeName.Substring(firstBracketPosition + 1, typeName.Length - firstBracketPosition - 2);
                    var argumentTypes = SplitGenericArguments(remainingString).Select(s => ConvertStringToType(s)).ToArray();



                    // Names containing "+" already carry the arity suffix from
                    // ConvertTypeToString. Other names get "`" plus the argument count added back,
                    // so "Dictionary<string,int>" looks up "Dictionary`2".
                    Type genericType = baseTypeName.IndexOf("+") > -1 ? ConvertStringToType(baseTypeName) : ConvertStringToType(baseTypeName + "`" + argumentTypes.Length);
                    type = genericType.MakeGenericType(argumentTypes);
                }
                else
                    type = GetType(typeName);

                typeCache.Add(typeName, type);
                return type;
            }
        }

        /// <summary>
        /// Splits on commas outside any &lt;&gt; or [] pair, e.g.
        /// "string,Dictionary&lt;int,string&gt;" yields "string" and
        /// "Dictionary&lt;int,string&gt;". The piece after the last comma is yielded once the loop
        /// ends.
        /// </summary>
        private static IEnumerable<string> SplitGenericArguments(string args)
        {
            int brackets = 0;
            int ptr = 0;
            int lastPtr = -1;

            foreach(char c in args)
            {
                if (c == '<' || c == '[')
                    brackets++;
                else if (c == '>' || c == ']')
                    brackets--;
                else if (c == ',' && brackets == 0)
                {
                    yield return args.Substring(lastPtr + 1, ptr - lastPtr - 1);
                    lastPtr = ptr;
                }

                ptr++;
            }

            yield return args.Substring(lastPtr + 1, args.Length - lastPtr - 1);
        }

        /// <summary>
        /// Plain names go to TypeUtils.SearchType. A missing type raises InvalidOperationException
        /// instead of returning null, so an unresolved name never reaches the cache.
        /// </summary>
        private static Type GetType(string typeName)
        {
            Type type = TypeUtils.SearchType(typeName);
            if (type == null)
                throw new InvalidOperationException(string.Format("Type \"{0}\" could not be found in any loaded assembly", typeName));
            return type;
        }
    }
}
