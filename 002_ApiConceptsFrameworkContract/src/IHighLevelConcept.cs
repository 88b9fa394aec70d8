using System.Collections.Generic;
using System.Reflection;



namespace ApiConceptsFramework.Contract
{
    /// <summary>
    /// Represents a high-level concept for software construct, independent from any particular
    /// programming language.
    /// </summary>
    public interface IHighLevelConcept
    {
        /// <summary>
        /// Gets a <see cref="System.Type"/> that's the parent of all types of expressions
        /// which can hold the low-level concepts on which this high-level concept should
        /// be applied.
        /// </summary>
        /// <remarks>
        /// <para>
        /// For example, if the current concept is storing the number of searches, as well
        /// as referencing a ranking of the used API methods by the currently equivalent
        /// "request" expression, this should be defined to a very general type as
        /// <see cref="System.Linq.Expressions.Expression"/> which could store a call to such
        /// a construct in a wide variety of API's.
        /// </para>
        /// <para>
        /// On the other hand, if the current high-level concept returns data which only
        /// makes sense when implemented on a particular API, and not in general, creating
        /// an empty interface type which is implemented only by the uses for which the
        /// current high-level concept is anticipated is preferred (see, for
        /// example, <see cref="System.Linq.Expressions.LambdaExpression"/> from the
        /// same API).
        /// </para>
        /// </remarks>
        System.Type InputDataType { get; }



        /// <summary>
        /// Invokes the current high-level concept object from an analysis task.
        /// </summary>
        /// <param name="apiAssemblies">
        /// The list of referenced .NET assemblies representing the API to be analyzed.
        /// </param>
        /// <param name="data">
        /// The list of previously calculated low-level concept uses on an expression.
        /// Generally, this will be filtered by the connector so that it only contains
        /// values which are suitable for this particular high-level concept.
        /// </param>
        /// <param name="hcInputData">
        /// The input data collection provided by the client to this instance.
        /// </param>
        /// <param name="otherHcData">
        /// The high-level concept evaluations previously returned before this one. This is
        /// provided so that the instance has quick access to the evaluations for other
        /// high-level concepts, which might be employed to return the evaluation for
        /// the current concept.
        /// </param>
        /// <param name="ide">
        /// A value indicating which IDE will be used.
        /// </param>
        /// <returns>
        /// The high-level concept evaluation result for its use in the previously returned
        /// expression connector.
        /// </returns>
        HcEvaluationResult Evaluate(List<Assembly> apiAssemblies,
            IEnumerable<ConceptInstance> data, IHcEvaluationInput hcInputData,
            IEnumerable<HcEvaluationResult> otherHcData, IDE ide = IDE.VisualStudioOrSimilar);
    }
}
