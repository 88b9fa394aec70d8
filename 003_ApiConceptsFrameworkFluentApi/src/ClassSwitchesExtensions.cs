/*
 * Records on the evaluator how many implementation classes the API requires. The count goes into
 * the evaluator's class-switches input data, and each call overwrites the previous value.
 */
using System.Linq.Expressions;
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.HCs;

namespace ApiConceptsFramework.FluentApi
{
  public static class ClassSwitchesExtensions
  {
    public static void NumberOfImplementationClasses(this ApiEvaluator eval, int numberOfClasses)
    {
      var inputData = eval.GetOrCreateHcInputData<HCs.ClassSwitchesInputData>();
      inputData.NumberOfClasses = numberOfClasses;
    }
  }
}
