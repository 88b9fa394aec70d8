/*
 * Models calling a method as a concept with base costs of 10 for search and 5 for usage. Search
 * adds scores for total members, members sharing the name's first three letters, and overloads.
 * Usage adds parameter and return-value scores.
 */
using ApiConceptsFramework.Concepts.Properties;
using ApiConceptsFramework.Contract;


namespace ApiConceptsFramework.Concepts
{
    public class MethodCall : ILowLevelConcept
    {
        private readonly IMeasurableProperty[] _searchProperties = new IMeasurableProperty[]
            {
                new NumberOfMembers(),new NumberOfMembersWithSamePrefix(),new NumberOfOverloads()
            };
        
        /// <summary>
        /// UsageOfReturnParameter throws unless the target member is a method or constructor, so
        /// targets of this concept must be one of those.
        /// </summary>
        private readonly IMeasurableProperty[] _usageProperties = new IMeasurableProperty[]
            {				
                new NumberOfParameters(),new UsageOfReturnParameter()
            };

        public int BaseSearchComplexity { get { return 10; } }

        public int BaseUsageComplexity { get { return 5; } }

        public IMeasurableProperty[] SearchProperties { get { return _searchProperties; } }

        public IMeasurableProperty[] UsageProperties { get { return _usageProperties; } }
    }
}
