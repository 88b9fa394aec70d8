/*
 * Scores a method or constructor by its effective parameter count: ordinary plus generic
 * parameters, less the extended parameter of an extension method. The result plus
 * NumberOfParamAdaptation is handed to CostCalculationExtensions.CalculateIncrementalComplexity
 * with 2.5 per parameter. Suggestions are based on the plain parameter count instead.
 */
using System;
using System.Collections.Generic;
using ApiConceptsFramework.Contract;
using System.Reflection;

namespace ApiConceptsFramework.Concepts.Properties
{
    public class NumberOfParameters : IMeasurableProperty
    {
        /// <summary>
        /// Mutable offset added to the computed count before scoring; 0 leaves the count unchanged.
        /// </summary>
        internal int NumberOfParamAdaptation = 0;
        internal const int NumberOfParamsForSuggestingReduction = 5;
        internal const float ParameterComplexity = 2.5f; //1+parameter check (can be bypassed through overloads)
        internal const int ReturnParameterComplexity = 7;

        public float CalculateComplexity(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            if (!(target.Member is MethodInfo) && !(target.Member is ConstructorInfo))
                throw new ArgumentException("target.Member must be a MethodInfo or ConstructorInfo!", "target");

            var numberOfParameters = CalculateNumberOfParameters(target);
            return CostCalculationExtensions.CalculateIncrementalComplexity(numberOfParameters + NumberOfParamAdaptation, 0f, 0, ParameterComplexity, 0);
        }

        private static int CalculateNumberOfParameters(MeasurableTarget target)
        {
            MethodBase mb = (MethodBase)target.Member;
            var isExtension = mb.IsExtensionMethod();
            // Constructors and non-generic methods contribute no generic parameters.
            var numberOfGenericParams = mb.IsGenericMethod ? mb.GetGenericArguments().Length : 0;
            var numberOfParams = mb.GetParameters().Length;

            return CalculateNumberOfParameters(numberOfParams, numberOfGenericParams, isExtension);
        }

        /// <summary>
        /// Example: Foo&lt;T&gt;(this IEnumerable&lt;T&gt; s, int n) has 2 parameters and 1
        /// generic, giving 3. It loses 1 as an extension and 1 more for being generic, ending at 1.
        /// </summary>
        private static int CalculateNumberOfParameters(int parametersCount, int genericParametersCount, bool isExtension)
        {
            var numberOfParameters = parametersCount + genericParametersCount;
            if (isExtension)
            {
                numberOfParameters--;
                if (genericParametersCount > 0)
                    numberOfParameters--;   //Additional generic parameters count twice for extensions, 
                                            //because you need to remember which type the extension method is defined for 
                                            //and which ones are additional
            }
            return numberOfParameters;
        }

        public IEnumerable<string> GetSuggestions(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            // Uses the raw parameter count, so generics are not included and an extension's first
            // parameter still counts. A five-parameter extension method therefore triggers the
            // suggestion.
            var numberOfParams = ((MethodBase)target.Member).GetParameters().Length;
            // The threshold is inclusive: exactly five parameters already produces the message.
            if(numberOfParams >= NumberOfParamsForSuggestingReduction)
                yield return "Member has a high number of " + numberOfParams + " parameters. Consider reducing parameters by e.g. providing an overload or merging multiple parameters into one.";
        }
    }
}
