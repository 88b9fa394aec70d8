/*
 * Models implementing a member as a concept with base costs of 10 for search and 5 for usage. Only
 * usage has a property: the NumberOfParameters score.
 */
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.Concepts.Properties;


namespace ApiConceptsFramework.Concepts
{
    public class MemberImplementation : ILowLevelConcept
    {
        /// <summary>
        /// Empty, so the search cost before learning effects is the fixed 10 for any target.
        /// </summary>
        private readonly IMeasurableProperty[] _searchProperties = new IMeasurableProperty[]
            {				
            };

        private readonly IMeasurableProperty[] _usageProperties = new IMeasurableProperty[]
            {				
                new NumberOfParameters()
            };

        public int BaseSearchComplexity { get { return 10; } }

        public int BaseUsageComplexity { get { return 5; } }

        public IMeasurableProperty[] SearchProperties { get { return _searchProperties; } }

        public IMeasurableProperty[] UsageProperties { get { return _usageProperties; } }		
    }
}
