/*
 * Abstract base giving concept instances two integer usage counters, both defaulting to zero.
 */
namespace ApiConceptsFramework.Contract
{
    public abstract class UsedItem
    {
        public int PreviousUsages { get; set; }

        public int NumberOfUsages { get; set; }
    }
}
