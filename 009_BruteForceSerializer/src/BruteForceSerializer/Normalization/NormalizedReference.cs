/*
 * Points to another normalized object by its id instead of embedding that object.
 */
using BruteForceSerializer.Contract.Internal;

namespace BruteForceSerializer.Normalization
{
    class NormalizedReference : INormalizedReference
    {
        public NormalizedReference(int objectIndex)
        {
            ObjectId = objectIndex;
        }

        public int ObjectId { get; private set; }
    }
}
