namespace ApiConceptsFramework.Contract
{
    /// <summary>
    /// Represents an IDE available to the user, for which the tool will adapt at code analysis
    /// time.
    /// </summary>
    public enum IDE
    {
        /// <summary>
        /// Visual Studio or any similar IDE with IntelliSense auto-complete capability.
        /// </summary>
        VisualStudioOrSimilar,

        /// <summary>
        /// Eclipse or any similar IDE with auto-complete capability.
        /// </summary>
        EclipseOrSimilar,

        /// <summary>
        /// No IDE named: the user's IDE is unknown or not specified.
        /// </summary>
        Unknown
    }
}
