/*
 * Models accessing a field as a concept, with base costs of 10 for search and 7 for usage. Search
 * cost grows with the member count and with the count of members sharing a name prefix.
 */
using ApiConceptsFramework.Concepts.Properties;
using ApiConceptsFramework.Contract;



namespace ApiConceptsFramework.Concepts
{
    public class FieldAccess : ILowLevelConcept
    {
        private readonly IMeasurableProperty[] _searchProperties = new IMeasurableProperty[]
            {
                new NumberOfMembers(), new NumberOfMembersWithSamePrefix()
            };

        /// <summary>
        /// Empty, so the usage cost is the base of 7 before the learning effect and HcData are
        /// applied.
        /// </summary>
        private readonly IMeasurableProperty[] _usageProperties = new IMeasurableProperty[]
            {				
            };

        public int BaseSearchComplexity { get { return 10; } }

        public int BaseUsageComplexity { get { return 7; } }

        public IMeasurableProperty[] SearchProperties { get { return _searchProperties; } }

        public IMeasurableProperty[] UsageProperties { get { return _usageProperties; } }
    }
}
