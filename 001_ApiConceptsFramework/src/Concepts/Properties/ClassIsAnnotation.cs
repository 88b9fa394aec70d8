/*
 * Property that adds a fixed cost of 8 when the target type is an attribute class, and 0
 * otherwise; it never produces suggestions.
 */
using System;
using System.Collections.Generic;
using ApiConceptsFramework.Contract;
using System.Reflection;

namespace ApiConceptsFramework.Concepts.Properties
{
    public class ClassIsAnnotation : IMeasurableProperty
    {
        internal const int AdditionalCostForAnnotation = 8;

        public float CalculateComplexity(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            // Attribute itself also matches, since IsAssignableFrom is true for the same type.
            if (typeof(Attribute).IsAssignableFrom(target.Type)) return AdditionalCostForAnnotation;

            return 0;
        }

        public IEnumerable<string> GetSuggestions(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            return new string[0];
        }
    }
}
