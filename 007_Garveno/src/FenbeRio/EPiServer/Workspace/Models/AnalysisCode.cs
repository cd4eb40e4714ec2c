/*
 * A name and value pair; MaxAnalysisCodeItemsAttribute counts distinct Name values.
 */
namespace FenbeRio.EPiServer.Workspace.Models
{
    public class AnalysisCode
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
