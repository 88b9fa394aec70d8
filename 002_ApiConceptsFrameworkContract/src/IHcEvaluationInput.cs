namespace ApiConceptsFramework.Contract
{
    /// <summary>
    /// Represents the input data collection which a client provides to a high-level concept
    /// (see <see cref="IHighLevelConcept.InputDataType"/>).
    /// </summary>
    public interface IHcEvaluationInput
    {
    }
}
