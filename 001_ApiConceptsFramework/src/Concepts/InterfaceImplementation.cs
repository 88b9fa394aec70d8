/*
 * Models implementing an interface as a concept with no measurable properties. Its cost depends
 * only on the fixed bases of 0 for search and 12 for usage, plus learning effects and HcData.
 */
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.Concepts.Properties;

namespace ApiConceptsFramework.Concepts
{
    public class InterfaceImplementation : ILowLevelConcept
    {
        /// <summary>
        /// Both property arrays are empty, so GetSuggestions yields nothing for this concept.
        /// </summary>
        private readonly IMeasurableProperty[] _searchProperties = new IMeasurableProperty[]
            {
            };

        private readonly IMeasurableProperty[] _usageProperties = new IMeasurableProperty[]
            {
            };

        public int BaseSearchComplexity { get { return 0; } }

        public int BaseUsageComplexity { get { return 12; } }

        public IMeasurableProperty[] SearchProperties { get { return _searchProperties; } }

        public IMeasurableProperty[] UsageProperties { get { return _usageProperties; } }
    }
}
