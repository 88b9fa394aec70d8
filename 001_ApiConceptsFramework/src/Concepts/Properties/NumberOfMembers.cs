/*
 * Property that scores how many members compete with the target, at one eighteenth of a point per
 * member beyond the first; it offers no suggestions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiConceptsFramework.Contract;

namespace ApiConceptsFramework.Concepts.Properties
{
    public class NumberOfMembers : IMeasurableProperty
    {
        internal const float NumberOfMembersToComplexityFactor = 1.0f / 18.0f;

        public float CalculateComplexity(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            // The flag is true only for a static member that is not an extension method.
            bool hideStaticClassMembers = target.Member.IsStatic() && !target.Member.IsExtensionMethod();
            var members = target.GetMembersForComplexityCalculation(hideStaticClassMembers).Select(m => m.Name);
            // With an unknown IDE, same-named members such as overloads count once; for a known
            // IDE each one counts.
            if (ide == IDE.Unknown) members = members.Distinct();

            int numMembers = members.Count();

            // For example, 19 members give 18/18 = 1, and an empty set gives -1/18.
            return (numMembers - 1) * NumberOfMembersToComplexityFactor;
        }

        public IEnumerable<string> GetSuggestions(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            return new string[0];
        }
    }
}
