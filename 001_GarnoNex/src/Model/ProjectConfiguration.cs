namespace GarnoNex.Model
{
    /// <summary>
    /// For storing project-specific configuration information
    /// </summary>
    public class ProjectConfiguration
    {
        /// <summary>
        /// Holds only a name.
        /// </summary>
        public string Name { get; set; }
    }
}
