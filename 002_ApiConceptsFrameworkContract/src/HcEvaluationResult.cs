using System.Collections.Generic;



namespace ApiConceptsFramework.Contract
{
    /// <summary>
    /// Represents the evaluation of a high-level concept use on an expression in a
    /// source file.
    /// </summary>
    public class HcEvaluationResult
    {
        /// <summary>
        /// Gets or sets the high-level concept which is evaluated and resulted in the
        /// inclusion of the current evaluation result.
        /// </summary>
        public IHighLevelConcept HighLevelConcept { get; set; }

        /// <summary>
        /// Gets or sets the precalculated general complexity of an expression where the
        /// current high-level concept has been used.
        /// </summary>
        public float GeneralComplexity { get; set; }

        /// <summary>
        /// Gets or sets the complete description which accounts for the general
        /// complexity/construct score.
        /// </summary>
        public string GeneralDescription { get; set; }

        /// <summary>
        /// Gets or sets a pre-calculated list of common suggestions to make the general
        /// complexity/construct score of an expression low.
        /// </summary>
        public List<string> GeneralSuggestions { get; set; }



        /// <summary>
        /// Gets the list of specific data provided by each use of the high-level concept
        /// in several low-level concept uses in an expression.
        /// </summary>
        public List<HcComplexityData> ComplexityData { get; set; }
    }
}
