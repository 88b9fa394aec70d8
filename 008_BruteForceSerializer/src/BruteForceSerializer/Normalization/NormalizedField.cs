/*
 * An immutable name/value pair holding one field of a normalized object.
 */
using BruteForceSerializer.Contract.Internal;

namespace BruteForceSerializer.Normalization
{
	internal class NormalizedField : INormalizedField
	{
		public NormalizedField(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; private set; }
	}
}
