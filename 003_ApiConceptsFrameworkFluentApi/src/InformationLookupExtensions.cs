/*
 * Lets callers mark a concept instance as needing external information lookups. The extensions
 * work on a tuple of evaluator and concept, and add an entry to the evaluator's information-lookup
 * input data.
 */
using System;
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.HCs;

namespace ApiConceptsFramework.FluentApi
{
  public static class InformationLookupExtensions
  {
    public static void RequiresInformationLookup(this Tuple<ApiEvaluator, ConceptInstance> evalAndConcept)
    {
      // The singular form passes a count of one to the plural form.
      RequiresInformationLookups(evalAndConcept, 1);
    }

    public static void RequiresInformationLookups(this Tuple<ApiEvaluator, ConceptInstance> evalAndConcept, int numberOfLookups)
    {
      var inputData = evalAndConcept.Item1.GetOrCreateHcInputData<HCs.InformationLookupInputData>();
      // Each call adds a separate entry, so marking the same concept twice records it twice
      // instead of merging the counts.
      inputData.ConceptsRequiringLookup.Add(new ConceptWithLookup { Concept = evalAndConcept.Item2, NumberOfLookups = numberOfLookups});
    }
  }
}
