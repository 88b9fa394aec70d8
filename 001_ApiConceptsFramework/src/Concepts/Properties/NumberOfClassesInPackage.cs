/*
 * Property that scores how crowded the target type's namespace is. It counts the visible types in
 * the same assembly that share that namespace. The cost is linear in the count, and a suggestion
 * appears only above 30.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiConceptsFramework.Contract;
using System.Reflection;

namespace ApiConceptsFramework.Concepts.Properties
{
    public class NumberOfClassesInPackage : IMeasurableProperty
    {
        internal const float NumberOfClassesToComplexityFactor = 0.1f;
        internal const int NumberOfClassesForSuggestingReduction = 30;

        public float CalculateComplexity(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            int numberOfClasses = GetNumberOfClassesInPackage(target.Type);
            // Ten classes cost nothing and fewer give a negative value. For example, 40 classes
            // give (40 - 10) * 0.1 = 3, and 5 give -0.5.
            return (numberOfClasses - 10) * NumberOfClassesToComplexityFactor;
        }

        public IEnumerable<string> GetSuggestions(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            int numberOfClasses = GetNumberOfClassesInPackage(target.Type);

            // A count of exactly 30 still yields no suggestion.
            if (numberOfClasses <= NumberOfClassesForSuggestingReduction) yield break;

            yield return "There is a high number of " + numberOfClasses + " classes in namespace " + target.Type.Namespace + ", which may make the class " + target.Type.Name + " hard to find. Consider restructuring/adding additional namespaces.";
        }

        private int GetNumberOfClassesInPackage(Type type)
        {
            // Counts only types from the target's own assembly, including the target itself when
            // it is visible.
            return type.Assembly.GetTypes().Count(t => t.Namespace == type.Namespace && t.IsVisible);
        }
    }
}
