/*
 * Turns a normalized object graph into JSON text and parses that text back into the same
 * normalized shapes. Each object becomes a JSON object whose first two properties are "_Id" and
 * "_Type", followed by one property per field in field order. Nested objects are written inline
 * the same way, references become {"_ObjectId": n}, and any other value is written as a JSON
 * scalar. Reading depends on that layout: the first property name of each JSON object decides
 * whether it is rebuilt as an object or a reference, and the id and type are then read by position
 * before the fields.
 */
using System.IO;
using BruteForceSerializer.Contract.Internal;
using BruteForceSerializer.Normalization;
using Newtonsoft.Json;

namespace BruteForceSerializer.Formatting
{
    static class Formatter
    {
        /// <summary>
        /// A null root gives the text "null"; indenting changes only whitespace, not which
        /// properties are written or their order.
        /// </summary>
        public static string Format(INormalizedObject objectGraphRoot, bool indent)
        {
            using (StringWriter textWriter = new StringWriter())
            {
                JsonTextWriter jtw = new JsonTextWriter(textWriter);
                if (indent)
                    jtw.Formatting = Newtonsoft.Json.Formatting.Indented;
                Format(jtw, objectGraphRoot);
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// The null check matters only for the root: a field holding null fails the type test in
        /// WriteObjectFields and is written as a plain value instead.
        /// </summary>
        private static void Format(JsonTextWriter jtw, INormalizedObject objectGraphRoot)
        {
            if (objectGraphRoot == null)
            {
                jtw.WriteNull();
                return;
            }
            jtw.WriteStartObject();
            WriteJsonObject(jtw, objectGraphRoot);
            jtw.WriteEndObject();
        }

        private static void WriteJsonObject(JsonTextWriter jtw, INormalizedObject objectGraphRoot)
        {
            WriteObjectHeader(jtw, objectGraphRoot);
            WriteObjectFields(jtw, objectGraphRoot);
        }

        /// <summary>
        /// The id must be written first, because DeFormat tells objects from references by the
        /// first key and DeFormatObject reads the id and type by position.
        /// </summary>
        private static void WriteObjectHeader(JsonTextWriter jtw, INormalizedObject objectGraphRoot)
        {
            jtw.WritePropertyName("_Id");
            jtw.WriteValue(objectGraphRoot.Id);
            jtw.WritePropertyName("_Type");
            jtw.WriteValue(objectGraphRoot.Typename);
        }

        private static void WriteObjectFields(JsonTextWriter jtw, INormalizedObject objectGraphRoot)
        {
            foreach (INormalizedField field in objectGraphRoot.Fields)
            {
                jtw.WritePropertyName(field.Name);
                // Objects recurse inline through Format, references become a one-property object,
                // and everything else, null included, goes to WriteValue.
                if (field.Value is INormalizedObject)
                    Format(jtw, (INormalizedObject)field.Value);
                else if (field.Value is INormalizedReference)
                    WriteObjectReference(jtw, field);
                else
                    jtw.WriteValue(field.Value);
            }
        }

        private static void WriteObjectReference(JsonTextWriter jtw, INormalizedField field)
        {
             
            jtw.WriteStartObject();
            jtw.WritePropertyName("_ObjectId");
            jtw.WriteValue(((INormalizedReference)field.Value).ObjectId);
            jtw.WriteEndObject();

        }

        /// <summary>
        /// A JSON null yields a null root; otherwise the text must start with an object, or
        /// DeFormat throws.
        /// </summary>
        public static INormalizedObject DeFormat(string objectString)
        {
            using (StringReader stringreader = new StringReader(objectString))
            {
                JsonTextReader jreader = new JsonTextReader(stringreader);
                jreader.Read();
                if (jreader.TokenType == JsonToken.Null)
                    return null;
                return (INormalizedObject)DeFormat(jreader);
            }
        }

        private static object DeFormat(JsonTextReader jtr)
        {
            //assuming jtr.tokenType == start object already
            if (jtr.TokenType != JsonToken.StartObject)
                throw new System.Exception("TokenType should be StartObject");
            // The reader is now on the first property name, which Format writes as "_Id" for
            // objects and "_ObjectId" for references; any other first key yields null.
            jtr.Read(); //read the id key

            if (jtr.Value.ToString() == "_Id")
                return DeFormatObject(jtr);
            else if (jtr.Value.ToString() == "_ObjectId")
                return DeFormatObjectReference(jtr);
            else
                return null;
        }

        private static NormalizedObject DeFormatObject(JsonTextReader jtr)
        {
            //no need to read startobejct - did that in DeFormat            
            jtr.Read(); //read the id value
            // Convert is used because the reader returns the number as a boxed value rather than
            // as an int.
            int id = System.Convert.ToInt32(jtr.Value);
            // The "_Type" key is skipped by position, without checking its name.
            jtr.Read();//type key
            jtr.Read();//type value
            string typestring = jtr.Value.ToString();
            NormalizedObject nobj = new NormalizedObject(typestring, id);

            // Each pass starts on a property name and ends on that property's last token, so the
            // next Read reaches either the next name or this object's EndObject, which ends the
            // loop and leaves the reader on it.
            while (jtr.Read() && jtr.TokenType != JsonToken.EndObject)
            {
                string fieldName = jtr.Value.ToString();
                jtr.Read();
                if (jtr.TokenType == JsonToken.StartObject)
                {
                    // The nested call leaves the reader on the nested object's EndObject, which
                    // keeps the loop's token position consistent.
                    nobj.AddField(fieldName, DeFormat(jtr));
                }
                else
                {
                    // Scalars keep whatever value the reader produced, not the original field
                    // type.
                    nobj.AddField(fieldName, jtr.Value);
                }
            }

            return nobj;
        }

        private static NormalizedReference DeFormatObjectReference(JsonTextReader jtr)
        {
            //no need to read startObject - did that in DeFormat
            //no need to read the _ObjectId key - did that in DeFormat
            jtr.Read(); //read the value
            NormalizedReference nref = new NormalizedReference(System.Convert.ToInt32(jtr.Value));
            // Consuming EndObject here leaves the reader where DeFormatObject expects it after a
            // nested value.
            jtr.Read();//eat the end object
            return nref;
        }
    }
}
