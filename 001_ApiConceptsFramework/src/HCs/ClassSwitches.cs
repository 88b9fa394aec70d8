using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.Concepts;

namespace ApiConceptsFramework.HCs
{
	/// <summary>
	/// Class to evaluate the cognitive complexity of having different implementation classes for implicitely related concepts.
	/// 
	/// This evaluation is developed from the code generation process by the authors of the extensible scheduling framework,
	/// (though there it is not about complexity of switching between implementation classes)
	/// http://dl.acm.org/citation.cfm?id=1808962
	/// 
	/// Related conceptual weights are specified along with framework usages,
	/// the complexity increases with the number of different ConceptInstances and a distinct weighting according to the concept type.
	/// 
	/// Additional category defining new concepts (this has been implemented here at the level of the framework evaluation, not for implementation separation) includes:
	/// - new concepts are more complex (4, 2.5, 2... compared to built-in classes like ADOBES &quot;Point&quot; with 1
	/// - generics are especially complex (4),
	/// </summary>
	public class ClassSwitches : IHighLevelConcept
	{
		public const int SwitchesPerAdditionalClass = 2;
		public const float ComplexityPerSwitch = 2.5f;
		public const float SwitchMultiplierForNewConcepts = 2.5f;
		public const float MinPercentOfNewConcepts = 0.2f;

		public HcEvaluationResult Evaluate(List<Assembly> apiAssemblies, IEnumerable<ConceptInstance> data, IHcEvaluationInput hcInputData, IEnumerable<HcEvaluationResult> otherHcData, IDE ide = IDE.Unknown)
		{
			if (hcInputData == null)
				return null;
			ClassSwitchesInputData classSwitchesInputData = hcInputData as ClassSwitchesInputData;
			if (classSwitchesInputData == null)
				throw new ArgumentException("hcInputData must be ClassSwitchesInputData", "hcInputData");
			if (classSwitchesInputData.NumberOfClasses < 2)
				return null;
			float percentageOfNewConcepts = CalculatePercentageOfNewConcepts(data);
			return GenerateResult(classSwitchesInputData.NumberOfClasses, percentageOfNewConcepts);
		}

		private HcEvaluationResult GenerateResult(int numberOfClasses, float percentNewConcepts)
		{
			HcEvaluationResult result = new HcEvaluationResult { HighLevelConcept = this };
			if (numberOfClasses < 1)
				return result;
			result.GeneralComplexity = CalculateComplexityFromNumberOfClasses(numberOfClasses, percentNewConcepts);
			result.GeneralDescription = "Complexity for switching between " + numberOfClasses + " implementation classes (" +
			                            (int)(percentNewConcepts*100) + "% new concepts)";
			return result;
		}

		private float CalculateComplexityFromNumberOfClasses(int numberOfClasses, float percentNewConcepts)
		{
			float result = (numberOfClasses - 1) * SwitchesPerAdditionalClass * ComplexityPerSwitch;
			if (percentNewConcepts > MinPercentOfNewConcepts)
				result *= SwitchMultiplierForNewConcepts;
			return result;
		}

		private float CalculatePercentageOfNewConcepts(IEnumerable<ConceptInstance> data)
		{
			float totalWeight = data.Sum(c => WeightOfNewConcept(c));
			float newWeight = data.Where(c => c.PreviousUsages == 0).Sum(c => WeightOfNewConcept(c));
			if (totalWeight == 0)
				return 0;
			return newWeight / totalWeight;
		}

		private int WeightOfNewConcept(ConceptInstance c)
		{
			if (c.Concept is ClassUsage)
				return 4;
			if (c.Concept is Instantiation)
				return 2;
			if (c.Concept is MethodCall)
				return 2;
			return 1;
		}

		public Type InputDataType
		{
			get { return typeof(ClassSwitchesInputData); }
		}
	}

	public class ClassSwitchesInputData : IHcEvaluationInput
	{
		private int _numberOfClasses;

		public int NumberOfClasses
		{
			get { return _numberOfClasses; }
			set { _numberOfClasses = value; }
		}
	}
}
