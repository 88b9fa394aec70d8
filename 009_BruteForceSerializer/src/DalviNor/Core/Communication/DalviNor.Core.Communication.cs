namespace DalviNor.Core.Communication
{
    internal static class SerializableCheck {
        public static void CheckIfMessageTypesCanBeSerialized<TContract>(this DalviNor.Contracts.Serialization.IAlvaliaSerializer serializer) where TContract : Microsoft.Ccr.Core.IPort, new() {
            System.Collections.Generic.IEnumerable<System.Type> typesForSerializationCheck = SerializableCheck.GetTypesForSerializationCheck<TContract>();
            bool flag = false;
            string text = "";

            foreach (System.Type current in typesForSerializationCheck) {
                string str;

                if (!serializer.CanTypeBeSerialized(current, out str)) {
                    flag = true;
                    text = text + str + "; ";
                }
            }

            if (flag) {
                throw new DalviNor.Contracts.Exceptions.AlvaliaSerializationException("One or more of the Worker's message types cannot be serialized with the used serializer! Details: " + text);
            }
        }

        internal static System.Collections.Generic.IEnumerable<System.Type> GetTypesForSerializationCheck<TContract>() where TContract : Microsoft.Ccr.Core.IPort, new() {
            System.Type[] source = null;
            TContract instance = default(TContract) != null ? default(TContract) : new TContract();

            if (instance is Microsoft.Ccr.Core.IPortSet) {
                source = DalviNor.Contracts.CcrExtensions.PortHelpers.GetMessageTypes((Microsoft.Ccr.Core.IPortSet)((object)instance));
            } else {
                source = new System.Type[] {
                    DalviNor.Contracts.CcrExtensions.PortHelpers.GetMessageType(instance)
                };
            }

            System.Collections.Generic.IEnumerable<System.Type> nestedMessageTypes = System.Linq.Enumerable.SelectMany<System.Type, System.Type>(System.Linq.Enumerable.SelectMany<System.Type, System.Type>(source, delegate(System.Type t) {
                return SerializableCheck.TypeIsPortType(t) ? new System.Type[] {
                    t
                } : System.Linq.Enumerable.Where<System.Type>(System.Linq.Enumerable.Union<System.Type>(System.Linq.Enumerable.Select<System.Reflection.FieldInfo, System.Type>(t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public), (System.Reflection.FieldInfo f) => f.FieldType), System.Linq.Enumerable.Select<System.Reflection.PropertyInfo, System.Type>(t.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public), (System.Reflection.PropertyInfo p) => p.PropertyType)), new System.Func<System.Type, bool>(SerializableCheck.TypeIsPortType));
            }), (System.Type t) => DalviNor.Contracts.CcrExtensions.PortHelpers.GetMessageTypes(t));

            return System.Linq.Enumerable.Where<System.Type>(System.Linq.Enumerable.Concat<System.Type>(source, nestedMessageTypes), new System.Func<System.Type, bool>(SerializableCheck.TypeIsNotPortType));
        }
        internal static bool TypeIsPortType(System.Type t) {
            return typeof(Microsoft.Ccr.Core.IPort).IsAssignableFrom(t);
        }
        internal static bool TypeIsNotPortType(System.Type t) {
            return !SerializableCheck.TypeIsPortType(t);
        }
    }

    internal static class SerializationExtensions {
        public static byte[] SerializeCausalityContext(this DalviNor.Contracts.Serialization.IAlvaliaSerializer serializer, DalviNor.Contracts.Messaging.CausalityContext causalityContext) {
            return SerializationExtensions.Serialize<DalviNor.Contracts.Messaging.CausalityContext>(serializer, causalityContext);
        }
        public static DalviNor.Contracts.Messaging.CausalityContext DeserializeCausalityContext(this DalviNor.Contracts.Serialization.IAlvaliaSerializer serializer, byte[] serializedCausalityContext) {
            return SerializationExtensions.Deserialize<DalviNor.Contracts.Messaging.CausalityContext>(serializer, serializedCausalityContext);
        }
        public static byte[] SerializeMessageContent(this DalviNor.Contracts.Serialization.IAlvaliaSerializer serializer, DalviNor.Contracts.Messaging.RemoteMessage content) {
            return SerializationExtensions.Serialize<DalviNor.Contracts.Messaging.RemoteMessage>(serializer, content);
        }
        public static DalviNor.Contracts.Messaging.RemoteMessage DeserializeMessageContent(this DalviNor.Contracts.Serialization.IAlvaliaSerializer serializer, byte[] serializedContent) {
            return SerializationExtensions.Deserialize<DalviNor.Contracts.Messaging.RemoteMessage>(serializer, serializedContent);
        }
        private static byte[] Serialize<T>(DalviNor.Contracts.Serialization.IAlvaliaSerializer serializer, T obj) where T : class {
            if (obj != null) {
                try {
                    return serializer.Serialize(obj);
                } catch (System.Exception innerException) {
                    throw new DalviNor.Contracts.Exceptions.AlvaliaSerializationException("Error serializing message content: " + innerException.Message, innerException);
                }
            } else {
                return null;
            }
        }
        private static T Deserialize<T>(DalviNor.Contracts.Serialization.IAlvaliaSerializer serializer, byte[] serializedObj) {
            if (serializedObj != null) {
                try {
                    return (T)((object)serializer.Deserialize(serializedObj));
                } catch (System.Exception innerException) {
                    throw new DalviNor.Contracts.Exceptions.AlvaliaSerializationException("Error deserializing message content: " + innerException.Message, innerException);
                }
            } else {
                return default(T);
            }
        }
    }
}
