namespace ApiConceptsFramework.Contract
{
    /// <summary>
    /// Represents a low-level concept for software constructs.
    /// </summary>
    public interface ILowLevelConcept
    {
        /// <summary>
        /// Gets the base search complexity associated with this concept.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This represents the search cost of this concept, which will be added to the
        /// calculated search complexity through several concept properties. The "open"
        /// complexity gets added to this base complexity to generate the final general score.
        /// </para>
        /// <para>
        /// This represents, for example, the article that precedes a noun in English language
        /// in definition expressions, such as "a" or "the". This complexity is intended to
        /// account for the complexity in searching for such a concept.
        /// </para>
        /// <para>
        /// It can, optionally, account for the cost of this low-level concept if it doesn't
        /// require any additional checking of already written conditions. As an
        /// example, an automatic transmission doesn't require adding write-time checks to any
        /// of the gear options.
        /// </para>
        /// </remarks>
        int BaseSearchComplexity { get; }

        /// <summary>
        /// Gets the base usage complexity associated with this concept.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This represents the use complexity of this concept in general, regardless of the
        /// usage details measured by the concept properties.
        /// </para>
        /// <para>
        /// It can, optionally, account for the cost of this low-level concept if it doesn't
        /// require any additional checking of already written conditions. As an
        /// example, an automatic transmission doesn't require adding write-time checks to any
        /// of the gear options.
        /// </para>
        /// </remarks>
        int BaseUsageComplexity { get; }



        /// <summary>
        /// Gets an array of measurable properties which indicate how complex is to search for
        /// an API feature which uses the current concept.
        /// </summary>
        IMeasurableProperty[] SearchProperties { get; }

        /// <summary>
        /// Gets an array of measurable properties which indicate how complex is to create
        /// code with the current concept.
        /// </summary>
        IMeasurableProperty[] UsageProperties { get; }
    }
}
