/*
 * Turns a normalized object graph into JSON text with Json.NET and parses such text back. Each
 * object becomes a JSON object that starts with "_Id" and "_Type", followed by one property per
 * field. Nested objects are written inline, references as {"_ObjectId": n}, and all other values
 * as plain JSON values. Reading depends on that exact property order and rebuilds NormalizedObject
 * and NormalizedReference instances from it.
 */
using System;
using System.IO;
using BruteForceSerializer.Contract.Internal;
using BruteForceSerializer.Normalization;
using Newtonsoft.Json;

namespace BruteForceSerializer.Formatting
{
	internal static class Formatter
	{
		public static string Format(INormalizedObject objectGraphRoot, bool indent)
		{
			using (var sw = new StringWriter())
			{
				var jtw = new JsonTextWriter(sw);
				// Indentation only changes whitespace, which the reader skips, so DeFormat accepts
				// both forms.
				if (indent) jtw.Formatting = Newtonsoft.Json.Formatting.Indented;

				Format(jtw, objectGraphRoot);

				return sw.ToString();
			}
		}

		private static void Format(JsonTextWriter jtw, INormalizedObject objectGraphRoot)
		{
			// A null root or nested object is written as JSON null, and DeFormat turns a null root
			// back into null.
			if(objectGraphRoot == null)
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

				// Nested objects recurse into Format and so are embedded inline. A null value is
				// not an INormalizedObject, so it falls through to WriteValue, which writes JSON
				// null.
				if (field.Value is INormalizedObject) Format(jtw, (INormalizedObject)field.Value);
				else if (field.Value is INormalizedReference) WriteObjectReference(jtw, field);
				else jtw.WriteValue(field.Value);
			}
		}

		private static void WriteObjectReference(JsonTextWriter jtw, INormalizedField field)
		{
			jtw.WriteStartObject();

			jtw.WritePropertyName("_ObjectId");
			jtw.WriteValue(((INormalizedReference) field.Value).ObjectId);

			jtw.WriteEndObject();
		}

		/// <summary>
		/// Expects text produced by Format. For example,
		/// {"_Id":1,"_Type":"Foo","Bar":{"_ObjectId":0}} yields object 1 of type Foo whose field
		/// Bar holds a reference to object 0.
		/// </summary>
		public static INormalizedObject DeFormat(string objectString)
		{
			using (var sr = new StringReader(objectString))
			{
				var jtr = new JsonTextReader(sr);
				jtr.Read();
				if (jtr.TokenType == JsonToken.Null) return null;

			    return (INormalizedObject)DeFormat(jtr);
			}
		}

	    private static object DeFormat(JsonTextReader jtr)
	    {
	        // Dispatches on the first property name: "_Id" marks a full object and "_ObjectId" a
	        // reference, and any other name yields null. On return the reader sits on the object's
	        // EndObject token.
	        if (jtr.TokenType != JsonToken.StartObject) throw new Exception("TokenType should be StartObject");
	        jtr.Read();

	        if (jtr.Value.ToString() == "_Id") return DeFormatObject(jtr);
	        if (jtr.Value.ToString() == "_ObjectId") return DeFormatObjectReference(jtr);

	        return null;
	    }

        private static NormalizedObject DeFormatObject(JsonTextReader jtr)
        {
            jtr.Read();
            // Json.NET reports JSON integers as Int64, hence the conversion to int.
            int objectId = Convert.ToInt32(jtr.Value);
            // Steps onto the "_Type" property name, which is skipped by position rather than
            // checked; the next Read reaches its value.
            jtr.Read();

            jtr.Read();
            string typename = jtr.Value.ToString();

            var result = new NormalizedObject(typename, objectId);

            // Each iteration reads a property name and then its value. The loop stops once
            // EndObject is read, which leaves the reader positioned where the caller expects.
            while (jtr.Read() && (jtr.TokenType != JsonToken.EndObject))
            {
                string fieldName = jtr.Value.ToString();
                jtr.Read();

                if (jtr.TokenType == JsonToken.StartObject)
                {
                    result.AddField(fieldName, DeFormat(jtr));
                }
                else
                {
                    // Primitive values are stored as the reader produced them, so integers come
                    // back as long.
                    result.AddField(fieldName, jtr.Value);
                }
            }

            return result;
        }

	    private static NormalizedReference DeFormatObjectReference(JsonTextReader jtr)
	    {
	        // Reads the id value, then moves onto the closing EndObject so the caller's next Read
	        // continues after the reference.
	        jtr.Read();
	        var result = new NormalizedReference(Convert.ToInt32(jtr.Value));
	        jtr.Read();
	        return result;
	    }
	}
}
