/*
 * Adds a cost to concepts that require looking up external information. Each lookup costs a base
 * of 8, reduced over repeated usage by a learning effect and multiplied by the concept's lookup
 * count. The result is appended to the concept's own HcData, and Evaluate returns only a general
 * description. Null input or an empty list gives null, and a wrong input type throws.
 */
using System;
using System.Collections.Generic;
using ApiConceptsFramework.Contract;

namespace ApiConceptsFramework.HCs
{
    public class InformationLookup : IHighLevelConcept
    {
        public const float ExternalInformationLookupComplexity = 8f; //Meinung
        /// <summary>
        /// Reduces the cost by up to 0.5 over 2 steps, with a 0.5 reduction for repeated usages in
        /// the same context.
        /// </summary>
        private readonly LearningEffect _informationLookupLearningEffect = new LearningEffect(0.5f, 2, reductionForMultipleUsagesInSameContext: 0.5f);

        public float CalculateCost(UsedItem item)
        {
            return CalculateCost(item.NumberOfUsages, item.PreviousUsages);
        }

        /// <summary>
        /// Example: 1 usage with 0 previous costs 8. 2 usages with 0 previous cost 8 + 8*0.5 = 12.
        /// 1 usage with 1 previous costs 8*(1-0.5*1/2) = 6. With 3 or more previous, the usage
        /// count exceeds 2 steps and the cost is 4.
        /// </summary>
        public float CalculateCost(int numberOfUsages, int previousUsages)
        {
            return _informationLookupLearningEffect.CalculateComplexityForMultipleUsages(ExternalInformationLookupComplexity, numberOfUsages, previousUsages);
        }

        public Type InputDataType { get { return typeof(InformationLookupInputData); } }

        public HcEvaluationResult Evaluate(List<System.Reflection.Assembly> apiAssemblies, IEnumerable<ConceptInstance> data, IHcEvaluationInput hcInputData, IEnumerable<HcEvaluationResult> otherHcData, IDE ide = IDE.Unknown)
        {
            if (hcInputData == null)
                return null;

            InformationLookupInputData ilids = hcInputData as InformationLookupInputData;
            if (ilids == null)
                throw new ArgumentException("hcInputData must be InformationLookupInputData", "hcInputData");

            if (ilids.ConceptsRequiringLookup.Count == 0)
                return null;

            // Results are written into the concept instances as a side effect, before the general
            // result is returned.
            CalculateComplexityForConceptsWithExternalLookup(ilids.ConceptsRequiringLookup);

            return new HcEvaluationResult
            {
                HighLevelConcept = this,
                GeneralDescription = "Some concepts require lookup of external information - this should be prevented where possible."
            };
        }

        private void CalculateComplexityForConceptsWithExternalLookup(IEnumerable<ConceptWithLookup> conceptsRequiringExternalClassLookup)
        {
            foreach(var c in conceptsRequiringExternalClassLookup)
            {
                // Example: a concept with 2 usages, 0 previous and 3 lookups receives 12 * 3 = 36.
                c.Concept.HcData.Add(
                new HcComplexityData
                {
                    HighLevelConcept = this,
                    UsageComplexity = CalculateCost(c.Concept)*c.NumberOfLookups, //Not learning here because different members are looked up.
                    Description = "lookup of external information (" + c.NumberOfLookups + " lookups)"
                });
            }
        }
    }
}
