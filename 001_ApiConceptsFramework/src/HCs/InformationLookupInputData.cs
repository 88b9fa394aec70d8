using ApiConceptsFramework.Contract;
using System.Collections.Generic;

namespace ApiConceptsFramework.HCs
{
    public class InformationLookupInputData : IHcEvaluationInput
    {
        public List<ConceptWithLookup> ConceptsRequiringLookup { get; private set; }

        public InformationLookupInputData()
            : base()
        {
            ConceptsRequiringLookup = new List<ConceptWithLookup>();
        }
    }
}
