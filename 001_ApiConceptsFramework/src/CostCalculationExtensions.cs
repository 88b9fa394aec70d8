/*
 * Extension methods that turn a ConceptInstance into search and usage complexity scores, plus a
 * helper for costs that grow per item. Each score adds the concept's base value to its property
 * scores for the target. That sum is passed through a LearningEffect for the instance's usage
 * counts, then the matching HcData values are added.
 */
using System.Collections.Generic;
using System.Linq;
using ApiConceptsFramework.Contract;

namespace ApiConceptsFramework
{
    public static class CostCalculationExtensions
    {
        #region CalculateXXComplexity

        public static float CalculateSearchComplexity(this ConceptInstance c, IDE ide = IDE.Unknown)
        {
            // Uses LearningEffect.Search, just as the usage overload below uses
            // LearningEffect.Usage.
            return c.CalculateSearchComplexity(LearningEffect.Search, ide);
        }

        public static float CalculateSearchComplexity(this ConceptInstance c, LearningEffect learningEffect, IDE ide = IDE.Unknown)
        {
            float baseComplexity = c.Concept.BaseSearchComplexity + c.Concept.SearchProperties.Sum(p => p.CalculateComplexity(c.Target, ide));
            float complexity = learningEffect.CalculateComplexityForMultipleUsages(baseComplexity, c.NumberOfUsages, c.PreviousUsages);
            // HcData values are added after the learning effect, so repeated use does not reduce
            // them.
            complexity += c.HcData.Sum(p => p.SearchComplexity);
            return complexity;
        }

        public static float CalculateUsageComplexity(this ConceptInstance c, IDE ide = IDE.Unknown)
        {
            return c.CalculateUsageComplexity(LearningEffect.Usage, ide);
        }

        public static float CalculateUsageComplexity(this ConceptInstance c, LearningEffect learningEffect, IDE ide = IDE.Unknown)
        {
            float baseComplexity = c.Concept.BaseUsageComplexity + c.Concept.UsageProperties.Sum(p => p.CalculateComplexity(c.Target, ide));
            float complexity = learningEffect.CalculateComplexityForMultipleUsages(baseComplexity, c.NumberOfUsages, c.PreviousUsages);
            // As with search, HcData usage values are added outside the learning effect.
            complexity += c.HcData.Sum(p => p.UsageComplexity);
            return complexity;
        }
        #endregion

        public static IEnumerable<string> GetSuggestions(this ILowLevelConcept concept, MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            // Suggestions from search properties come before those from usage properties.
            return concept.SearchProperties.Concat(concept.UsageProperties).SelectMany(p => p.GetSuggestions(target, ide));
        }

        #region Helper Methods
        /// <summary>
        /// Sums per-item costs for indices 0 to numberOfItems - 1. Items at or after
        /// baseComplexityStartIndex add the base amount. Items at or after
        /// increasedComplexityStartIndex add a further step-growing amount. For example, 4 items
        /// with base 1 from index 1 and increase 0.5 from index 2 give 1 + 1.5 + 2 = 4.5. A count
        /// of zero or less returns 0.
        /// </summary>
        public static float CalculateIncrementalComplexity(this int numberOfItems, float baseComplexityPerItem, int baseComplexityStartIndex, float increasedComplexityValue, int increasedComplexityStartIndex)
        {
            float uc = 0;

            for (int i = 0; i < numberOfItems; i++)
            {
                if (i >= baseComplexityStartIndex)
                    uc += baseComplexityPerItem;

                if (i >= increasedComplexityStartIndex)
                    uc += increasedComplexityValue * (i - (increasedComplexityStartIndex - 1));
            }

            return uc;
        }
        #endregion
    }
}
