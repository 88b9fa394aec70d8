/*
 * Converts CLR types to compact type-name strings and back, with caches in both directions so each
 * distinct type or name is worked out once. TypeToString builds names recursively: predefined
 * short names such as "int" or "List`1", a "[rank]" suffix for arrays, "<args>" for constructed
 * generics, "+" for nested types and full names otherwise, with optional "=len,len" array lengths.
 * Resolve strips those lengths, and ConvertStringToType parses the remaining name by its last
 * character, recursing into element types and generic arguments. Plain names fall back to an
 * assembly search through TypeUtils. Both caches are guarded by locks and seeded in the static
 * constructor.
 */
namespace TypeResolve
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class TypeResolver
    {
        // Resolved Types Cache
        static readonly Dictionary<Type, string> nameCache = new Dictionary<Type, string>();
        /// <summary>
        /// Keys here never carry the "=len" suffix, because Resolve strips it before the lookup.
        /// </summary>
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>
        /// Each entry is added to both caches in the static constructor, so a name or type repeated
        /// here would make Dictionary.Add throw there.
        /// </summary>
        static readonly Dictionary<string, Type> predefinedMappings = new Dictionary<string, Type>
        {
            {"string", typeof(string)},
            {"int", typeof(int)},
            {"byte", typeof(byte)},
            {"short", typeof(short)},
            {"long", typeof(long)},
            {"bool", typeof(bool)},
            {"Guid", typeof(Guid)},
            {"List`1", typeof(List<>)},
            {"Dictionary`2", typeof(Dictionary<,>)},
            {"DictionaryEntry", typeof(DictionaryEntry)},
            {"Type", typeof(Type)}
        };

        static TypeResolver()
        {
            foreach (var mapping in predefinedMappings)
            {
                nameCache.Add(mapping.Value, mapping.Key);
                typeCache.Add(mapping.Key, mapping.Value);
            }
        }

        /// <summary>
        /// Uses the indexer, so it overwrites any existing entry in either direction, including a
        /// predefined or already cached name.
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

        /// <summary>
        /// For an array instance the length of every dimension is appended after "=": a new
        /// int[3,4] gives "int[2]=3,4". Without an instance, or for a type that is not an array,
        /// only the cached name is returned.
        /// </summary>
        public static string TypeToString(Type type, object arrayInstance)
        {
            string result = ConvertTypeToString(type);
            if (type.IsArray && arrayInstance != null)
            {
                var arrayData = (Array)arrayInstance;
                for (int i = 0; i < arrayData.Rank; i++)
                {
                    result += i == 0 ? "=" : ",";
                    result += arrayData.GetLength(i);
                }
            }
            return result;
        }

        private static string ConvertTypeToString(Type type)
        {
            // Monitor locks are reentrant, so the recursive calls below for element types, generic
            // arguments and declaring types can take this lock again on the same thread.
            lock (nameCache)
            {
                if (nameCache.ContainsKey(type))
                    return nameCache[type];

                var sb = new StringBuilder("");

                // An int[] becomes "int[1]" and an int[,] becomes "int[2]"; the rank is written
                // every time, and ConvertStringToType relies on that.
                if (type.IsArray)
                {
                    sb.Append(ConvertTypeToString(type.GetElementType()));
                    sb.Append("[");
                    sb.Append(type.GetArrayRank());
                    sb.Append("]");
                }
                else if (type.IsGenericType)
                {
                    // A nested generic keeps its own Name, which still ends in the backtick and
                    // arity, giving for example "Outer+Inner`1<int>"; ConvertStringToType sees the
                    // "+" and resolves that name without appending an arity.
                    if (type.ReflectedType != null)
                    {
                        // nested generics
                        sb.Append(ConvertTypeToString(type.ReflectedType));
                        sb.Append("+");
                        sb.Append(type.Name);
                        sb.Append("<");
                        sb.Append(string.Join(",", type.GetGenericArguments().Select(t => ConvertTypeToString(t)).ToArray()));
                        sb.Append(">");
                    }
                    else if (type.IsGenericTypeDefinition)
                    {
                        // generic type
                        sb.Append(type.Namespace);
                        sb.Append(".");
                        sb.Append(type.Name);
                    }
                    else
                    {
                        // concrete generic type
                        var defTypeName = ConvertTypeToString(type.GetGenericTypeDefinition());
                        // Drops the last two characters of the definition's name, the backtick and
                        // a one-digit arity: "List`1" becomes "List", so List<int> is written as
                        // "List<int>".
                        sb.Append(defTypeName.Substring(0, defTypeName.Length - 2));
                        sb.Append("<");
                        sb.Append(string.Join(",", type.GetGenericArguments().Select(t => ConvertTypeToString(t)).ToArray()));
                        sb.Append(">");
                    }
                }
                else
                {
                    if (type.ReflectedType != null)
                    {
                        // nested normal
                        sb.Append(ConvertTypeToString(type.ReflectedType));
                        sb.Append("+");
                        sb.Append(type.Name);
                    }
                    else
                        sb.Append(type.FullName);
                }
                var result = sb.ToString();
                nameCache.Add(type, result);
                return result;
            }
        }

        public static Type Resolve(string typeName)
        {
            int[] _;
            return Resolve(typeName, out _);
        }


        public static Type Resolve(string typeName, out int[] arrayDimensions)
        {  
            // Only names built with an array instance contain "]=": "int[2]=3,4" is cut into
            // "int[2]" and the lengths {3, 4}. Any other name leaves arrayDimensions null.
            bool isArrayWithDims = (typeName.IndexOf("]=") > -1);
            arrayDimensions = null;
            if (isArrayWithDims)
            {
                var sdim = typeName.Split(new string[] { "]=" }, StringSplitOptions.None);
                typeName = sdim[0] + "]";
                var dim = sdim[1].Split(new char[] { ',' });
                // A length that is not a number makes int.Parse throw.
                arrayDimensions = dim.Select(s => int.Parse(s)).ToArray();
            }
            return ConvertStringToType(typeName);
        }

        private static Type ConvertStringToType(string typeName)
        {
            lock (typeCache)
            {
                if (typeCache.ContainsKey(typeName))
                    return typeCache[typeName];

                Type result = null;
                // Only the final character is checked, so a name like "List<int>[1]" is treated as
                // an array whose element name is then parsed as a generic.
                bool isArray = typeName.EndsWith("]");
                bool isGeneric = typeName.EndsWith(">");

                if (isArray)
                {
                    // Cuts the three-character "[N]" suffix and reads the single rank digit:
                    // "int[2]" gives the element "int" and rank 2.
                    Type elementType = ConvertStringToType(typeName.Substring(0, typeName.Length - 3));
                    char arrayRank = typeName[typeName.Length - 2];
                    int dimensions = int.Parse(arrayRank.ToString());
                    // Rank 1 uses the parameterless MakeArrayType, since MakeArrayType(1) would
                    // give a multidimensional rank-1 array type rather than a plain vector such as
                    // int[].
                    result = dimensions > 1 ? elementType.MakeArrayType(dimensions) : elementType.MakeArrayType();
                }
                else if (isGeneric)
                {
                    int firstBrace = typeName.IndexOf('<');
                    var nameOfType = typeName.Substring(0, firstBrace);
                    // Takes everything between the first "<" and the final ">":
                    // "Dictionary<string,List<int>>" yields the name "Dictionary" and the
                    // arguments "string,List<int>".
                    var genericArgs = typeName.Substring(firstBrace + 1, typeName.Length - firstBrace - 2);
                    var splittedGenericArgs = SplitGenericArguments(genericArgs).Select(s => ConvertStringToType(s)).ToArray();
                    // Names without "+" get a backtick and the argument count appended, so
                    // "Dictionary" with two arguments is looked up as "Dictionary`2", matching the
                    // predefined or namespace-qualified definition name; nested names already
                    // carry their arity.
                    var type = nameOfType.IndexOf("+") > -1 ?
                             ConvertStringToType(nameOfType) :
                             ConvertStringToType(nameOfType + "`" + splittedGenericArgs.Length);
                    result = type.MakeGenericType(splittedGenericArgs);
                }
                else
                    result = GetType(typeName);
                // A failed lookup never gets here because GetType throws, so null is never cached.
                typeCache.Add(typeName, result);
                return result;
            }
        }

        /// <summary>
        /// Splits an argument list only at commas outside angle or square brackets:
        /// "string,Dictionary&lt;int,long&gt;" gives "string" and "Dictionary&lt;int,long&gt;". An
        /// empty string yields one empty argument.
        /// </summary>
        static IEnumerable<string> SplitGenericArguments(string args)
        {
            var lastCommaPos = -1; var currentPos = 0; var depth = 0;

            foreach(char c in args)
            {
                if(c == '<' || c == '[') 
                    depth++;
                else if (c == '>' || c == ']')
                    depth--;
                else if (c == ',' && depth == 0)
                {
                    yield return args.Substring(lastCommaPos + 1, currentPos - lastCommaPos - 1);
                    lastCommaPos  = currentPos;
                }    
                currentPos++;
            }
            yield return args.Substring(lastCommaPos + 1, args.Length - lastCommaPos - 1);
        }

        /// <summary>
        /// Turns a failed assembly search into an exception rather than a null type.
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
