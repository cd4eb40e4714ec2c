using System.Collections.Generic;

namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ProjectModel
    {
        /// <summary>
        /// Gets or sets the name of the project.
        /// </summary>
        /// <value>
        /// The name of the project.
        /// </value>
        public string ProjectName { get; set; }
        /// <summary>
        /// Gets or sets the project description.
        /// </summary>
        /// <value>
        /// The project description.
        /// </value>
        public string ProjectDescription { get; set; }
        /// <summary>
        /// Gets or sets the e pi server translation project I d.
        /// </summary>
        /// <value>
        /// The e pi server translation project I d.
        /// </value>
        public string EPiServerTranslationProjectID { get; set; }
    }

    /// <summary>
    /// ReadProjectModel
    /// </summary>
    public class ReadProjectModel : ProjectModel
    {
        /// <summary>
        /// Gets or sets the pages.
        /// </summary>
        /// <value>
        /// The pages.
        /// </value>
        public List<ReadProjectPropertyModel> Pages { get; set; }
        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        public string Language { get; set; }
        /// <summary>
        /// Gets or sets the percent done.
        /// </summary>
        /// <value>
        /// The percent done.
        /// </value>
        public int PercentDone { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ReadProjectModel"/> is updated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if updated; otherwise, <c>false</c>.
        /// </value>
        public bool Updated { get; set; }
        /// <summary>
        /// Gets or sets the handle results.
        /// </summary>
        /// <value>
        /// The handle results.
        /// </value>
        public List<HandleResult> HandleResults { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadProjectModel"/> class.
        /// </summary>
        public ReadProjectModel()
        {
            HandleResults = new List<HandleResult>();
            Pages = new List<ReadProjectPropertyModel>();
        }
    }

    /// <summary>
    /// ReadProjectPageModel
    /// </summary>
    public class ReadProjectPageModel
    {
        /// <summary>
        /// Gets or sets the e pi server page I d.
        /// </summary>
        /// <value>
        /// The e pi server page I d.
        /// </value>
        public string EPiServerPageID { get; set; }
        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public List<ReadProjectPropertyModel> Properties { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadProjectPageModel"/> class.
        /// </summary>
        public ReadProjectPageModel()
        {
            Properties = new List<ReadProjectPropertyModel>();
        }
    }

    /// <summary>
    /// ReadProjectPropertyModel
    /// </summary>
    public class ReadProjectPropertyModel
    {
        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value>
        /// The name of the property.
        /// </value>
        public string PropertyName { get; set; }
        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        /// <value>
        /// The property value.
        /// </value>
        public string PropertyValue { get; set; }
    }

    public class HandleResult
    {
        public HandleResult()
        {
            CanDeleteMessage = false;
            Success = false;
        }

        public bool Success { get; set; }

        public bool CanDeleteMessage { get; set; }

        public string ErrorMessage { get; set; }

        public string Message { get; set; }

        public string Type { get; set; }

        public int TranslationPercentage { get; set; }

        public string TranslationStatus { get; set; }

        public string XML { get; set; }
    }
}
