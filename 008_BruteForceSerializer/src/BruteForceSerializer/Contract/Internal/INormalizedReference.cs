/*
 * Read-only view of a reference to another object by its id.
 */
namespace BruteForceSerializer.Contract.Internal
{
	public interface INormalizedReference
	{
		int ObjectId { get; }
	}
}
