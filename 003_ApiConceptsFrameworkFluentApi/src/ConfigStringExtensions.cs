/*
 * Adds a configuration string to the evaluator's config-string input data, together with how often
 * it is used in the evaluated code and how often it was used before.
 */
using System.Linq.Expressions;
using ApiConceptsFramework.Contract;

namespace ApiConceptsFramework.FluentApi
{
  public static class ConfigStringExtensions
  {
    public static void ConfigString(this ApiEvaluator eval, string configString, int numberOfUsages = 1, int previousUsages = 0)
    {
      var inputData = eval.GetOrCreateHcInputData<HCs.ConfigStringInputData>();
      // Each call appends a new entry, even for a string already added, so repeated calls are all
      // counted separately.
      inputData.ConfigStrings.Add(new HCs.ConfigStringValue { ConfigString = configString, NumberOfUsages = numberOfUsages, PreviousUsages = previousUsages });
    }
  }
}
