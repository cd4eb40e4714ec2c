namespace GarnoNex.Model
{
    /// <summary>
    /// For storing project analysis codes to pass over from episerver
    /// </summary>
    public class AnalysisCode
    {
        /// <summary>
        /// Name and value are passed as one analysis code entry.
        /// </summary>
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
