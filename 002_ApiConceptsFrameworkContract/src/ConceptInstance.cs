using System.Collections.Generic;



namespace ApiConceptsFramework.Contract
{
    /// <summary>
    /// Represents an instance in which a low-level concept is used.
    /// </summary>
    public class ConceptInstance : UsedItem
    {
        /// <summary>
        /// Gets or sets the target of this instance, which corresponds to another concept
        /// which will be used to calculate the cost of this instance.
        /// </summary>
        public MeasurableTarget Target { get; set; }

        /// <summary>
        /// Gets or sets the low-level concept used.
        /// </summary>
        public ILowLevelConcept Concept { get; set; }



        /// <summary>
        /// Gets the list of data provided by the high-level concepts which use the current
        /// low-level concept.
        /// </summary>
        public List<HcComplexityData> HcData { get; set; }



        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public ConceptInstance()
        {
            HcData = new List<HcComplexityData>();
        }
    }
}
