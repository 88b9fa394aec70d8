using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.Concepts;

namespace ApiConceptsFramework.HCs
{
	/// <summary>
	/// Class to evaluate the cognitive complexity of a fluent interface.
	/// A fluent interface is interacted with by chaining calls of member methods.
	/// These methods either return void or the type the instance on which they are called is declared with.
	/// 
	/// This evaluation considers 
	/// - Method Chaining, the predecessor of fluent interfaces
	///    (not implemented because it would also imply that currently existing instantiation of existing concepts would have to be changed
	///     to have a class that could be used by other classes as initial target)
	///    
	/// - changing the class / interface that an object offers, even after many methods
	///    (this is more complex when using methods because there is no type checking)
	/// 
	/// - method chains
	///    (could either be expressed as using an additional weight for methods that are in long method chains, or by defining a long method chain as its own concept and instance) 
	///    
	/// - less relevance of return type
	/// </summary>
	public class FluentInterface : IHighLevelConcept
	{
		public const int MinClassChangesForComplexChain = 2;
		public const int ComplexityPerClassChangeInChain = 10;
		public const int AdditionalComplexityForFirstUsage = 5;
		public const int ReducedComplexityOfReturnValue = -2;

		public HcEvaluationResult Evaluate(List<Assembly> apiAssemblies, IEnumerable<ConceptInstance> data, IHcEvaluationInput hcInputData, IEnumerable<HcEvaluationResult> otherHcData, IDE ide = IDE.Unknown)
		{
			if (hcInputData == null)
				return null;
			FluentInterfaceInputData fluentInterfaceInputData = hcInputData as FluentInterfaceInputData;
			if (fluentInterfaceInputData == null)
				throw new ArgumentException("hcInputData must be FluentInterfaceInputData", "hcInputData");
			List<ConceptInstance> fluentMethodCalls = FindFluentMethodCalls(data, fluentInterfaceInputData.FluentMethodChains).ToList();
			if (fluentMethodCalls.Count == 0)
				return null;
			ApplyDataToFluentMethodCalls(fluentMethodCalls, ide);
			return new HcEvaluationResult
			       	{
			       		HighLevelConcept = this,
			       		ComplexityData = CalculateComplexityOfFluentMethodChains(fluentInterfaceInputData.FluentMethodChains).ToList()
			       	};
		}

		private static IEnumerable<ConceptInstance> FindFluentMethodCalls(IEnumerable<ConceptInstance> data, IEnumerable<FluentMethodChain> fluentMethodChains)
		{
			List<MethodInfo> fluentMethods = fluentMethodChains.SelectMany(f => f.Methods).Distinct().ToList();
			return data.Where(c => fluentMethods.Contains(c.Target.Member));
		}

		private void ApplyDataToFluentMethodCalls(IEnumerable<ConceptInstance> fluentMethodCalls, IDE ide)
		{
			foreach (ConceptInstance fluentMethodCall in fluentMethodCalls)
			{
				if (((MethodInfo)fluentMethodCall.Target.Member).ReturnType == typeof(void))
					throw new Exception("Method " + fluentMethodCall.Target.Member + " has no return parameter, so it cannot be a fluent method!");
				CalculateIncreasedComplexityForFirstUsage(fluentMethodCall);
			}
		}

		private void CalculateIncreasedComplexityForFirstUsage(ConceptInstance c)
		{
			c.HcData.Add(new HcComplexityData { HighLevelConcept = this, UsageComplexity = CalcComplexityWithUsagesAndLearningEffect(c, ReducedComplexityOfReturnValue) + (c.PreviousUsages == 0 ? AdditionalComplexityForFirstUsage : 0), Description = "less relevance of return parameter, increased complexity of first usage" });
		}

		private static float CalcComplexityWithUsagesAndLearningEffect(ConceptInstance c, float complexity)
		{
			return LearningEffect.Usage.CalculateComplexityForMultipleUsages(complexity, c.NumberOfUsages, c.PreviousUsages);
		}

		private IEnumerable<HcComplexityData> CalculateComplexityOfFluentMethodChains(IEnumerable<FluentMethodChain> fluentMethodChains)
		{
			foreach (FluentMethodChain fluentMethodChain in fluentMethodChains)
			{
				int numberOfClassChanges = CalculateNumberOfClassChangesInChain(fluentMethodChain);
				if (numberOfClassChanges > MinClassChangesForComplexChain)
				{
					int complexity = (numberOfClassChanges - MinClassChangesForComplexChain) * ComplexityPerClassChangeInChain;
					float complexityWithUsage = LearningEffect.Usage.CalculateComplexityForMultipleUsages(complexity, fluentMethodChain.NumberOfUsages, fluentMethodChain.PreviousUsages);
					yield return new HcComplexityData
					             	{
					             		HighLevelConcept = this,
					             		UsageComplexity = complexityWithUsage,
					             		Description = "Complex Method chain: " + string.Join(".", fluentMethodChain.Methods.Select(m => m.Name)) + " (" + numberOfClassChanges + " class changes, " + fluentMethodChain.NumberOfUsages + " usages, " + fluentMethodChain.PreviousUsages + " prev)"
					             	};
				}
			}
		}

		/// <summary>
		/// This implementation assumes that the declared type of the instance on which a fluent method is called determines the class the invoking method
		/// is actually calling the fluent method on, which is normally not the case, especially not in C#. (A method is called polmorphically!)
		/// Therefore, the complexity calculated here shouldn't be quite correct...
		/// </summary>
		private int CalculateNumberOfClassChangesInChain(FluentMethodChain methodChain)
		{
			int result = 0;
			Type lastReturnType = null;
			foreach (MethodInfo methodInfo in methodChain.Methods)
			{
				Type returnType = methodInfo.ReturnType;
				if ((lastReturnType != null) && (lastReturnType != returnType))
					result++;
				lastReturnType = returnType;
			}
			return result;
		}

		public Type InputDataType
		{
			get { return typeof(FluentInterfaceInputData); }
		}
	}

	public class FluentInterfaceInputData : IHcEvaluationInput
	{
		private List<FluentMethodChain> _fluentMethodChains;

		public List<FluentMethodChain> FluentMethodChains
		{
			get { return _fluentMethodChains; }
			set { _fluentMethodChains = value; }
		}

		public FluentInterfaceInputData()
		{
			FluentMethodChains = new List<FluentMethodChain>();
		}
	}

	public class FluentMethodChain : UsedItem
	{
		private List<MethodInfo> _methods;

		public List<MethodInfo> Methods
		{
			get { return _methods; }
			set { _methods = value; }
		}
	}
}
