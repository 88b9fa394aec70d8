using System.Collections.Generic;



namespace ApiConceptsFramework.Contract
{
    /// <summary>
    /// Represents a measurable property associated with a low-level concept.
    /// </summary>
    public interface IMeasurableProperty
    {
        /// <summary>
        /// Calculates the complexity for the current low-level concept based in its use context.
        /// </summary>
        /// <param name="target">
        /// The environment and declarative context in which the current property is used.
        /// </param>
        /// <param name="ide">
        /// The IDE the user has chosen for performing the calculations.
        /// </param>
        /// <returns>
        /// The cost for the target of the current measurable property.
        /// </returns>
        float CalculateComplexity(MeasurableTarget target, IDE ide = IDE.VisualStudioOrSimilar);

        /// <summary>
        /// Gets a list of suggested actions that the developer can take to reduce the cost of
        /// using the API feature which uses the concept to which the current property is
        /// associated.
        /// </summary>
        /// <param name="target">
        /// The environment and declarative context in which the current property is used.
        /// </param>
        /// <param name="ide">
        /// The IDE the user has chosen for performing the calculations.
        /// </param>
        /// <returns>
        /// A list of suggested developer actions.
        /// </returns>
        IEnumerable<string> GetSuggestions(MeasurableTarget target, IDE ide = IDE.VisualStudioOrSimilar);
    }
}
