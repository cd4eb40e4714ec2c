/*
 * Status members 0 to 4 take implicit values, while the last three are pinned at 101 to 103, so
 * adding earlier members cannot shift them.
 */
namespace Garveno.Translate
{
    public enum Status
    {
        New,
        TranslationInProgress,
        Imported,
        Published,
        Canceled,

        OrderedToBeTranslated = 101,
        InProgressToBeSentForTranslation = 102,
        InSendingForTranslation = 103
    }
    public enum TranslationActionEnum
    {
        EditProject,
        ViewProject,
        SendToTranslation,
        ImportProject,
        PublishProject,
        ArchiveProject,
        CancelProject,
        RemoveProject,
        CloneJob
    }
}
