/*
 * Lists the actions on a translation project, numbered 0 to 8.
 */
namespace Garveno.Translate;

public enum TranslationActionEnum
{
    EditProject = 0,
    ViewProject = 1,
    SendToTranslation = 2,
    ImportProject = 3,
    PublishProject = 4,
    ArchiveProject = 5,
    CancelProject = 6,
    RemoveProject = 7,
    CloneJob = 8
}
