/*
 * Lists the kinds of project message, with None as the default, 0.
 */
namespace FenbeRio.EPiServer.Workspace.Models;

public enum ProjectMessageModelType
{
    None,
    Update,
    Completion,
    ReadyForReview
}
