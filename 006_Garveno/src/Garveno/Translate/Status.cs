/*
 * Lists translation statuses. The values jump from 4 to 101, so the 101–103 states must not be
 * inferred from sequential numbering.
 */
namespace Garveno.Translate;

public enum Status
{
    New = 0,
    TranslationInProgress = 1,
    Imported = 2,
    Published = 3,
    Canceled = 4,
    OrderedToBeTranslated = 101,
    InProgressToBeSentForTranslation = 102,
    InSendingForTranslation = 103
}
