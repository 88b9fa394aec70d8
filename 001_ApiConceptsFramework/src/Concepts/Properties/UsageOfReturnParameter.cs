/*
 * Property that adds a cost of 8 when a call's result is consumed: the member must be a non-void
 * method, and the target must report its returned value as used. Constructors are accepted but
 * always score 0, and no suggestions are made.
 */
using System;
using System.Collections.Generic;
using ApiConceptsFramework.Contract;
using System.Reflection;

namespace ApiConceptsFramework.Concepts.Properties
{
    public class UsageOfReturnParameter : IMeasurableProperty
    {		
        internal const int ReturnParameterComplexity = 8;

        public float CalculateComplexity(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            // Any other member kind, such as a field or property, raises ArgumentException rather
            // than scoring 0.
            if (!(target.Member is MethodInfo) && !(target.Member is ConstructorInfo))
                throw new ArgumentException("target.Member must be a MethodInfo or ConstructorInfo!", "target");

            int cost = 0;

            if (HasUsedReturnParameter(target))
                cost += ReturnParameterComplexity;

            return cost;
        }

        private static bool HasUsedReturnParameter(MeasurableTarget target)
        {
            return target.Member is MethodInfo && ((MethodInfo)target.Member).ReturnType != typeof(void) && target.ReturnedValueIsUsed;
        }

        public IEnumerable<string> GetSuggestions(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            return new string[0];
        }
    }
}
