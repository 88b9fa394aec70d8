/*
 * Property that estimates how far down an alphabetical list the target sits among members sharing
 * its first three letters, ignoring case. Members are deduplicated by name, sorted and counted up
 * to the target's name. Each one costs half a point, and ten or more trigger a suggestion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiConceptsFramework.Contract;
using System.Reflection;

namespace ApiConceptsFramework.Concepts.Properties
{
    public class NumberOfMembersWithSamePrefix : IMeasurableProperty
    {
        internal const int NumberOfMembersForSuggestingReduction = 10;
        internal const float NumberOfMembersToComplexityFactor = 0.5f;

        public float CalculateComplexity(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            var members = DistinctExtensions.Distinct(GetMembersWithSamePrefix(target), m => m.Name);
            int count = CountMembersBefore(members, target.Member);
            return count * NumberOfMembersToComplexityFactor;
        }

        public IEnumerable<string> GetSuggestions(MeasurableTarget target, IDE ide = IDE.Unknown)
        {
            var members = DistinctExtensions.Distinct(GetMembersWithSamePrefix(target), m => m.Name);
            int count = CountMembersBefore(members, target.Member);
            // Exactly 10 preceding members already triggers the suggestion.
            if (count < NumberOfMembersForSuggestingReduction) yield break;

            yield return "There is a high number of members " + count + " with the same prefix as " + target.Member.Name + " listed before this member, which may make it hard to discover in the code completion window. Consider renaming or removing members.";
        }

        public IEnumerable<MemberInfo> GetMembersWithSamePrefix(MeasurableTarget target)
        {
            // Names of three characters or fewer use the whole name as the prefix. For example,
            // "Go" stays "Go", while "AddRange" gives "Add".
            string prefix = target.Member.Name.Length > 3 ? target.Member.Name.Substring(0, 3) : target.Member.Name;
            // The static flag here is just whether the member is static, without the
            // extension-method exemption used in NumberOfMembers.
            return target.GetMembersForComplexityCalculation(target.Member.IsStatic()).Where(m => m.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }

        public int CountMembersBefore(IEnumerable<MemberInfo> members, MemberInfo member)
        {
            // Sorting uses the default string comparer, and if the target's name never appears,
            // every member is counted. For example, sorted names Add, AddAll, AddRange with target
            // AddRange give 2.
            return members.OrderBy(m => m.Name).TakeWhile(memberBefore => member.Name != memberBefore.Name).Count();
        }
    }
}
