/*
 * Defines AnalysisCode as a name/value pair, and registers AnalysisCodes, a PropertyList of them,
 * as a custom EPiServer property type; MaxAnalysisCodeItemsAttribute counts distinct Name values
 * of these items.
 */
using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.PlugIn;
using EPiServer.Shell.ObjectEditing;
using FenbeRio.EPiServer.Workspace.EPiServerExtensions;

namespace FenbeRio.EPiServer.Workspace.Models
{
    public class AnalysisCode
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    [PropertyDefinitionTypePlugIn]
    public class AnalysisCodes : PropertyList<AnalysisCode>
    {
    }
}
