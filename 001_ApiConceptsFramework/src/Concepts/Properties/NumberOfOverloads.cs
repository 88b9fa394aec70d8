/*
 * Scores a method or constructor by where it falls among the same-named overloads of its type.
 * Overloads are sorted by parameter count and then by printable signature, and the number of
 * overloads ahead of the target, times a factor of 1, is the complexity. Methods come from the
 * target's complexity-calculation members with the same static flag and name. Constructors come
 * from the type's public constructors. No suggestions are produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiConceptsFramework.Contract;
using System.Reflection;

namespace ApiConceptsFramework.Concepts.Properties
{
    public class NumberOfOverloads : IMeasurableProperty
    {
        internal const float NumberOfOverloadsToComplexityFactor = 1;

        public float CalculateComplexity(MeasurableTarget target, Contract.IDE ide = Contract.IDE.Unknown)
        {
            // Fields and properties have no overloads, so any other member kind is rejected.
            if (!(target.Member is MethodInfo) && !(target.Member is ConstructorInfo))
                throw new ArgumentException("Target must be a MethodInfo or ConstructorInfo!", "target");

            IEnumerable<MethodBase> orderedOverloads;

            if (target.Member is MethodInfo)
                orderedOverloads = GetMethodOverloads(target);
            else
                orderedOverloads = GetConstructorOverloads(target);

            // Example: sorted overloads Foo(), Foo(Int32), Foo(Int32,Int32) with target Foo(Int32)
            // gives 1, so the first overload always scores 0.
            var positionOfThisMethod = CountMembersBefore(orderedOverloads, target.Member, target.Type.Name);

            return positionOfThisMethod * NumberOfOverloadsToComplexityFactor;
        }

        private static IEnumerable<MethodInfo> GetMethodOverloads(MeasurableTarget target)
        {
            return target.GetMembersForComplexityCalculation(target.Member.IsStatic())
                    .Where(m => m is MethodInfo && m.Name == target.Member.Name)
                    .Select(m => (MethodInfo)m).OrderBy(m => m.GetParameters().Length)
                    .ThenBy(m => m.ToPrintableString(target.Type.Name)).ToList();
        }

        private static IEnumerable<ConstructorInfo> GetConstructorOverloads(MeasurableTarget target)
        {
            return target.Type.GetConstructors()
                    .OrderBy(m => m.GetParameters().Length)
                    .ThenBy(m => m.ToPrintableString(target.Type.Name)).ToList();
        }

        public IEnumerable<string> GetSuggestions(MeasurableTarget target, Contract.IDE ide = Contract.IDE.Unknown)
        {
            return new string[0];
        }

        public int CountMembersBefore(IEnumerable<MethodBase> members, MemberInfo member, string typename)
        {
            // Counts members until the first one that shares the target's metadata definition. If
            // the target is not in the sequence, the full count is returned.
            return members.TakeWhile(m => !m.HasSameMetadataDefinitionAs(member)).Count();
        }

    }
}
