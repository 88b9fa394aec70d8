/*
 * Models using a class as a concept. Searching costs a fixed 30 and usage a base 21. The one usage
 * property adds 8 when the class is Attribute or derives from it.
 */
using ApiConceptsFramework.Concepts.Properties;
using ApiConceptsFramework.Contract;


namespace ApiConceptsFramework.Concepts
{
    public class ClassUsage : ILowLevelConcept
    {
        /// <summary>
        /// Empty, so the search cost stays at the base value of 30 for every class.
        /// </summary>
        private readonly IMeasurableProperty[] _searchProperties = new IMeasurableProperty[]
            {
                
            };

        private readonly IMeasurableProperty[] _usageProperties = new IMeasurableProperty[]
            {
                new ClassIsAnnotation()
            };

        public int BaseSearchComplexity { get { return 30; } }

        public int BaseUsageComplexity { get { return 21; } }

        public IMeasurableProperty[] SearchProperties { get { return _searchProperties; } }

        public IMeasurableProperty[] UsageProperties { get { return _usageProperties; } }
    }
}
