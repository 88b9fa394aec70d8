/*
 * Models inheritance as a concept with no base search cost and a base usage cost of 12. Search
 * adds the NumberOfOverloads score and usage adds the NumberOfParameters score.
 */
using ApiConceptsFramework.Concepts.Properties;
using ApiConceptsFramework.Contract;


namespace ApiConceptsFramework.Concepts
{
    public class Inheritance : ILowLevelConcept
    {
        private readonly IMeasurableProperty[] _searchProperties = new IMeasurableProperty[]
            {
                new NumberOfOverloads()
            };

        private readonly IMeasurableProperty[] _usageProperties = new IMeasurableProperty[]
            {				
                new NumberOfParameters()
            };

        /// <summary>
        /// Zero, so the search cost before learning effects is whatever NumberOfOverloads returns
        /// for the target.
        /// </summary>
        public int BaseSearchComplexity { get { return 0; } }

        public int BaseUsageComplexity { get { return 12; } }

        public IMeasurableProperty[] SearchProperties { get { return _searchProperties; } }

        public IMeasurableProperty[] UsageProperties { get { return _usageProperties; } }
    }
}
