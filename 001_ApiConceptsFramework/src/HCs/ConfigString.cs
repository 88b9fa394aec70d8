/*
 * Scores configuration strings supplied as evaluation input. Each string is split on ';' and ',',
 * and every non-empty element adds 9 to search and 9 to usage complexity. Those totals are then
 * spread over the string's usages with learning effects. Evaluate returns null without input or
 * strings, throws on a wrong input type, and otherwise yields one complexity entry per string with
 * zero general complexity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.Concepts;

namespace ApiConceptsFramework.HCs
{
    public class ConfigString : IHighLevelConcept
    {
        public static readonly char[] PossibleConfigStringSeparators = new char[] { ';', ',' };
        /// <summary>
        /// Names the input type that Evaluate accepts.
        /// </summary>
        public Type InputDataType { get { return typeof(ConfigStringInputData); } }

        public const float ConfigStringElementSearchComplexity = 9f;
        public const float ConfigStringElementUsageComplexity = 9f;
        /// <summary>
        /// Reduces usage cost by up to 0.5 over 1.5 steps. The two-argument constructor sets the
        /// same-context reduction to min(1, 0.5*1.5) = 0.75.
        /// </summary>
        private static readonly LearningEffect UsageLearningEffect = new LearningEffect(0.5f, 1.5f);

        public HcEvaluationResult Evaluate(List<System.Reflection.Assembly> apiAssemblies, IEnumerable<ConceptInstance> data, IHcEvaluationInput hcInputData, IEnumerable<HcEvaluationResult> otherHcData, IDE ide = IDE.Unknown)
        {
            // Missing input means nothing to evaluate, not an error.
            if (hcInputData == null)
                return null;

            ConfigStringInputData css = hcInputData as ConfigStringInputData;
            if (css == null)
                throw new ArgumentException("hcInputData must be ConfigStringInputData", "hcInputData");

            if (css.ConfigStrings.Count == 0)
                return null;

            return new HcEvaluationResult
            {
                HighLevelConcept = this,
                GeneralComplexity = 0,
                ComplexityData = css.ConfigStrings.Select(CalculateComplexityOfConfigString).ToList()
            };
        }

        private HcComplexityData CalculateComplexityOfConfigString(ConfigStringValue configStringValue)
        {
            // Example: "a=1;;b=2,c" splits into "a=1", "", "b=2", "c". Only the three non-empty
            // elements count, giving a base of 27 for both search and usage.
            float numberOfSearchElements = configStringValue.ConfigString.Split(PossibleConfigStringSeparators).Count(s => s.Length > 0);
            float searchComplexity = numberOfSearchElements * ConfigStringElementSearchComplexity;
            float usageComplexity = numberOfSearchElements * ConfigStringElementUsageComplexity;

            // Usages after the first in the same context are multiplied by (1 - same-context
            // reduction). Example: base 27, 2 usages, 0 previous gives search 27 + 27*(1-1) = 27
            // and usage 27 + 27*(1-0.75) = 33.75. Zero usages gives 0.
            return new HcComplexityData
            {
                HighLevelConcept = this,
                SearchComplexity = LearningEffect.Search.CalculateComplexityForMultipleUsages(searchComplexity, configStringValue.NumberOfUsages, configStringValue.PreviousUsages),
                UsageComplexity = UsageLearningEffect.CalculateComplexityForMultipleUsages(usageComplexity, configStringValue.NumberOfUsages, configStringValue.PreviousUsages),
                Description = "Config string: " + configStringValue.ConfigString + " (" + configStringValue.NumberOfUsages + " usages)",
                NumberOfUsages = configStringValue.NumberOfUsages
            };
        }
    }

}
