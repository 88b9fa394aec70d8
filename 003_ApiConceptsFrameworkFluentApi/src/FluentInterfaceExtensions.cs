/*
 * Records fluent method chains for the evaluator's fluent-interface input data. Each chain is
 * turned into its methods in call order by GetChainedMethodInfos, and stored with how often it is
 * used now and how often it was used before. Every call appends a new chain.
 */
using System;
using System.Linq.Expressions;
using ApiConceptsFramework.Contract;
using ApiConceptsFramework.HCs;

namespace ApiConceptsFramework.FluentApi
{
  public static class FluentInterfaceExtensions
  {
    /// <summary>
    /// Use this overload when the chain starts on an instance of T, as in x =&gt; x.A().B().
    /// </summary>
    public static void FluentMethodChain<T>(this ApiEvaluator eval, Expression<Action<T>> methodChainExpr, int numberOfUsages = 1, int previousUsages = 0)
    {
      var inputData = eval.GetOrCreateHcInputData<HCs.FluentInterfaceInputData>();
      inputData.FluentMethodChains.Add(new FluentMethodChain { Methods = methodChainExpr.GetChainedMethodInfos(), NumberOfUsages = numberOfUsages, PreviousUsages = previousUsages });
    }

    /// <summary>
    /// Use this overload for parameterless lambdas, such as chains that start from a captured
    /// variable.
    /// </summary>
    public static void FluentMethodChain(this ApiEvaluator eval, Expression<Action> methodChainExpr, int numberOfUsages = 1, int previousUsages = 0)
    {
      var inputData = eval.GetOrCreateHcInputData<HCs.FluentInterfaceInputData>();
      inputData.FluentMethodChains.Add(new FluentMethodChain { Methods = methodChainExpr.GetChainedMethodInfos(), NumberOfUsages = numberOfUsages, PreviousUsages = previousUsages });
    }
  }
}
