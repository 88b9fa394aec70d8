/*
 * Flags static method calls that act as factories. Each usage of such a call gets a "Factory
 * Method" entry with no complexity values, appended to that concept instance. A general result
 * carrying a suggestion is returned only if at least one usage was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.Concepts;
using System.Reflection;

namespace ApiConceptsFramework.HCs
{
    public class Factory : IHighLevelConcept
    {
        public HcEvaluationResult Evaluate(List<Assembly> apiAssemblies, IEnumerable<ConceptInstance> data, IHcEvaluationInput hcInputData, IEnumerable<HcEvaluationResult> otherHcData, IDE ide = IDE.Unknown)
        {
            // Selects MethodCall concepts whose static member is declared on the target type
            // itself and whose return type comes from one of the API assemblies. The return type
            // need not be the declaring type. The cast assumes a MethodCall's member is a
            // MethodInfo.
            var instanceCreationsOfApiTypes = data.Where(c => c.Concept is MethodCall && c.Target.Member.IsStatic() && c.Target.Type == c.Target.Member.DeclaringType && apiAssemblies.Contains(((MethodInfo)c.Target.Member).ReturnType.Assembly));

            int numberOfUsages = 0;

            foreach (var c in instanceCreationsOfApiTypes)
            {
                // One entry per usage, so a call with NumberOfUsages 3 adds three entries and
                // counts 3.
                for (int i = 0; i < c.NumberOfUsages; i++)
                {
                    numberOfUsages++;
                    c.HcData.Add(new HcComplexityData
                    {
                        HighLevelConcept = this,
                        Description = "Factory Method",
                    });
                }
            }

            HcEvaluationResult result;
            // Null signals that no factory usage was found. The entries added above carry all
            // per-call detail; the result holds only the suggestion.
            if (numberOfUsages == 0)
                result = null;
            else
                result = new HcEvaluationResult
                {
                    GeneralComplexity = 0,
                    HighLevelConcept = this,
                    GeneralSuggestions = new List<string> { "Use the factory pattern only when there are many instantiation options, otherwise normal instantiation should be preferred!" }
                };

            return result;
        }

        /// <summary>
        /// Evaluate ignores hcInputData, so no input type is declared.
        /// </summary>
        public Type InputDataType
        {
            get { return null; }
        }
    }
}
