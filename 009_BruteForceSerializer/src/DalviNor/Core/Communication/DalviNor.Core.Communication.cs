/*
 * Provides serializer extensions used around remote messaging. SerializableCheck gathers the
 * message types of a port contract, plus the message types of ports carried inside those messages,
 * and throws if the serializer reports any of them as unserializable. SerializationExtensions
 * wraps serialization of causality contexts and remote messages, so that null passes through
 * unchanged and any serializer failure surfaces as an AlvaliaSerializationException.
 */
namespace DalviNor.Core.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using DalviNor.Contracts.CcrExtensions;
    using DalviNor.Contracts.Exceptions;
    using DalviNor.Contracts.Messaging;
    using DalviNor.Contracts.Serialization;
    using Microsoft.Ccr.Core;

    internal static class SerializableCheck {
        /// <summary>
        /// Checks every type rather than stopping at the first failure, collecting each reason into
        /// one exception message separated by "; ".
        /// </summary>
        public static void CheckIfMessageTypesCanBeSerialized<TContract>(this IAlvaliaSerializer serializer) where TContract : IPort, new() {
            IEnumerable<Type> typesForSerializationCheck = GetTypesForSerializationCheck<TContract>();
            bool hasUnserializableTypes = false;
            string details = "";

            foreach (Type type in typesForSerializationCheck) {
                string reason;

                if (!serializer.CanTypeBeSerialized(type, out reason)) {
                    hasUnserializableTypes = true;
                    details = details + reason + "; ";
                }
            }

            if (hasUnserializableTypes) {
                throw new AlvaliaSerializationException("One or more of the Worker's message types cannot be serialized with the used serializer! Details: " + details);
            }
        }

        internal static IEnumerable<Type> GetTypesForSerializationCheck<TContract>() where TContract : IPort, new() {
            Type[] messageTypes = null;
            // default(TContract) is non-null only for a value type, so structs use their default
            // value and classes are constructed through the new() constraint.
            TContract instance = default(TContract) != null ? default(TContract) : new TContract();

            if (instance is IPortSet) {
                messageTypes = PortHelpers.GetMessageTypes((IPortSet)instance);
            } else {
                messageTypes = new Type[] {
                    PortHelpers.GetMessageType(instance)
                };
            }

            // Goes one level deep. A message type that is itself a port contributes its own
            // message types. Any other message type contributes the message types of ports exposed
            // by its public instance fields and properties; Union removes duplicates among those
            // field and property types.
            IEnumerable<Type> nestedMessageTypes = messageTypes
                .SelectMany(t => TypeIsPortType(t)
                    ? new Type[] { t }
                    : t.GetFields(BindingFlags.Instance | BindingFlags.Public).Select(f => f.FieldType)
                        .Union(t.GetProperties(BindingFlags.Instance | BindingFlags.Public).Select(p => p.PropertyType))
                        .Where(TypeIsPortType))
                .SelectMany(t => PortHelpers.GetMessageTypes(t));

            // Port types are filtered out, so only payload types reach the serializer check. The
            // result may repeat a type, which only makes the serializer check it again.
            return messageTypes.Concat(nestedMessageTypes).Where(TypeIsNotPortType);
        }
        internal static bool TypeIsPortType(Type t) {
            return typeof(IPort).IsAssignableFrom(t);
        }
        internal static bool TypeIsNotPortType(Type t) {
            return !TypeIsPortType(t);
        }
    }

    internal static class SerializationExtensions {
        public static byte[] SerializeCausalityContext(this IAlvaliaSerializer serializer, CausalityContext causalityContext) {
            return Serialize<CausalityContext>(serializer, causalityContext);
        }
        public static CausalityContext DeserializeCausalityContext(this IAlvaliaSerializer serializer, byte[] serializedCausalityContext) {
            return Deserialize<CausalityContext>(serializer, serializedCausalityContext);
        }
        public static byte[] SerializeMessageContent(this IAlvaliaSerializer serializer, RemoteMessage content) {
            return Serialize<RemoteMessage>(serializer, content);
        }
        public static RemoteMessage DeserializeMessageContent(this IAlvaliaSerializer serializer, byte[] serializedContent) {
            return Deserialize<RemoteMessage>(serializer, serializedContent);
        }
        /// <summary>
        /// Null input gives null bytes without calling the serializer. Any exception from the
        /// serializer is wrapped with its message and kept as the inner exception.
        /// </summary>
        private static byte[] Serialize<T>(IAlvaliaSerializer serializer, T obj) where T : class {
            if (obj != null) {
                try {
                    return serializer.Serialize(obj);
                } catch (Exception innerException) {
                    throw new AlvaliaSerializationException("Error serializing message content: " + innerException.Message, innerException);
                }
            } else {
                return null;
            }
        }
        /// <summary>
        /// Null bytes give default(T). The cast sits inside the try, so a payload of the wrong type
        /// also surfaces as an AlvaliaSerializationException, worded as a deserialization error.
        /// </summary>
        private static T Deserialize<T>(IAlvaliaSerializer serializer, byte[] serializedObj) {
            if (serializedObj != null) {
                try {
                    return (T)((object)serializer.Deserialize(serializedObj));
                } catch (Exception innerException) {
                    throw new AlvaliaSerializationException("Error deserializing message content: " + innerException.Message, innerException);
                }
            } else {
                return default(T);
            }
        }
    }
}
