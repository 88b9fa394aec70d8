/*
 * Read-only view of one object as an id, a type name and fields.
 */
using System.Collections.Generic;

namespace BruteForceSerializer.Contract.Internal
{
	public interface INormalizedObject
	{
		int Id { get; }
		string Typename { get; }
		IEnumerable<INormalizedField> Fields { get; }
	}
}
