using System;
using System.Linq;
using System.Threading.Tasks;
using ApiConceptsFramework.Contract;

namespace ApiConceptsFramework
{
    /// <summary>The Learning Effect (Power Law of Practice) describes the pattern, in which a measured property improves through usage.
    /// We use parameters fitted to 117 subjects measured in the study "Effort Economy in Task-Switching and Mixing" (Fig. 2b).
    /// The Learning Effect is connected to the maximum improvement (reduction) in complexity by a given number of learning steps.
    /// To apply the learning effect to an uknown number of usages (like in calculation of searches), we include a formular to calculate the
    /// sum of multiple complexities under the power law.
    /// </summary>
    /// <remarks>Learning Effect is applied independently of third level concepts (e.g. knowledge sources).</remarks>
    public class LearningEffect
    {
        public static readonly LearningEffect Search = new LearningEffect(1f, 1.25f, reductionForMultipleUsagesInSameContext:1f); //don't use this for reduced complexity to avoid search costs from getting negative in a few cases
        public static readonly LearningEffect Usage = new LearningEffect(0.4f, 2f);

        private readonly float _maxLearningReduction;
        private readonly float _learningSteps;
        private readonly float _reductionForMultipleUsagesInSameContext;

        public LearningEffect(float maxLearningReduction, float learningSteps) : this(maxLearningReduction, learningSteps, Math.Min(1f, maxLearningReduction * 1.5f))
        {
        }

        public LearningEffect(float maxLearningReduction, float learningSteps, float reductionForMultipleUsagesInSameContext)
        {
            _maxLearningReduction = maxLearningReduction;
            _learningSteps = learningSteps;
            _reductionForMultipleUsagesInSameContext = reductionForMultipleUsagesInSameContext;
        }

        public float MaxLearningReduction { get { return _maxLearningReduction; } }

        public float LearningSteps { get { return _learningSteps; } }

        public float ReductionForMultipleUsagesInSameContext { get { return _reductionForMultipleUsagesInSameContext; } }

        public float CalculateComplexity(float baseComplexity, int usage, int previousUsages)
        {
            if (usage < 1)
                throw new ArgumentException("usage must be > 0", "usage");

            //If usages are in the same context, they learn at once
            if (usage > 1)
                return baseComplexity * (1 - _reductionForMultipleUsagesInSameContext);

            usage = usage + previousUsages;

            if (usage == 1) //first use
                return baseComplexity;

            if (usage > (int)Math.Ceiling(LearningSteps)) //use more often than required to reach the minimum
                return baseComplexity * (1 - MaxLearningReduction);

            return baseComplexity * (1 - MaxLearningReduction * (usage - 1) / LearningSteps);
        }

        public float CalculateComplexityForMultipleUsages(float baseComplexity, int numberOfUsages, int previousUsages)
        {
            float result = 0f;
            for (int usage = 1; usage <= numberOfUsages; usage++)
            {
                var usageComplexity = CalculateComplexity(baseComplexity, usage, previousUsages);
                result += usageComplexity;
            }
            return result;
        }
    }
}
