/*
 * A mutable container for one object of a normalized graph: its id, its type name, and fields that
 * AddField appends and Fields returns in the same order.
 */
using System.Collections.Generic;
using BruteForceSerializer.Contract.Internal;

namespace BruteForceSerializer.Normalization
{
	internal class NormalizedObject : INormalizedObject
	{
		private readonly IList<INormalizedField> fields;

		public NormalizedObject(string typename, int objectId)
		{
			Id = objectId;
			Typename = typename;

			fields = new List<INormalizedField>();
		}

		public void AddField(string name, object value)
		{
			fields.Add(new NormalizedField(name, value));
		}

		public int Id { get; private set; }
		public string Typename { get; private set; }

		public IEnumerable<INormalizedField> Fields
		{
			get { return fields; }
		}
	}
}
