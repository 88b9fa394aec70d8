/*
 * Input for InformationLookup: the concepts that need external lookups, with their lookup counts.
 * The list is created in the constructor and has a private setter, so callers fill it in place and
 * cannot replace it.
 */
using ApiConceptsFramework.Contract;
using System.Collections.Generic;

namespace ApiConceptsFramework.HCs
{
    public class InformationLookupInputData : IHcEvaluationInput
    {
        public List<ConceptWithLookup> ConceptsRequiringLookup { get; private set; }

        public InformationLookupInputData()
        {
            ConceptsRequiringLookup = new List<ConceptWithLookup>();
        }
    }
}
