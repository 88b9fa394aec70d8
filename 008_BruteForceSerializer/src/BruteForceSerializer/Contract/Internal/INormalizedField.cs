/*
 * Read-only view of one named field and its value, for serialization.
 */
namespace BruteForceSerializer.Contract.Internal
{
	public interface INormalizedField
	{
		string Name { get; }
		object Value { get; }
	}
}
