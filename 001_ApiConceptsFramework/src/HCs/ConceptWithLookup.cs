/*
 * Pairs a concept instance with its number of external lookups, which InformationLookup multiplies
 * into that concept's cost.
 */
using ApiConceptsFramework.Contract;

namespace ApiConceptsFramework.HCs
{
    public class ConceptWithLookup
    {
        public ConceptInstance Concept { get; set; }
        public int NumberOfLookups { get; set; }
    }
}
