using System.Collections.Generic;



namespace ApiConceptsFramework.Contract
{
    /// <summary>
    /// Represents a set of data that can be provided by a high-level concept when it uses
    /// a low-level concept.
    /// </summary>
    public class HcComplexityData
    {
        /// <summary>
        /// Gets or sets the high-level concept which would provide the current data.
        /// </summary>
        public IHighLevelConcept HighLevelConcept { get; set; }

        /// <summary>
        /// Gets or sets the associated complexity over the search of the low-level concept use.
        /// </summary>
        public float SearchComplexity { get; set; }

        /// <summary>
        /// Gets or sets the associated complexity over the actual instantiation, setting or
        /// use of the low-level concept.
        /// </summary>
        public float UsageComplexity { get; set; }

        /// <summary>
        /// Gets or sets the number of times which triggered the generation of the current
        /// complexity data.
        /// </summary>
        /// <remarks>
        /// A single high-level concept may generate multiple complexity data from a single
        /// low-level concept instance. This can confuse the user, as the number of effective
        /// provided high-level concept data will be exactly the number of searches of the
        /// low-level concept.
        /// This value indicates the number of times the current complexity data was generated.
        /// </remarks>
        public int NumberOfUsages { get; set; }

        /// <summary>
        /// Gets or sets the complete description of the usage of the high-level and low-level
        /// concepts which generated the current complexity data.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the list of suggestions to make these complexities diminute.
        /// </summary>
        public List<string> Suggestions { get; set; }
    }
}
