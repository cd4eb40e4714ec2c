/*
 * Declares checks on whether a job can be sent, imported or published in a given workspace. The
 * import and publish checks also take an asset list, which may be null. Only the send-permission
 * check is async.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.Translate;

public interface ILionJobValidatorService
{
    bool IsJobValidToSend(TranslationProject job, Workspace workspace);
    bool IsJobValidToImport(TranslationProject job, Workspace workspace, List<TranslationProjectAsset>? assets);
    bool IsJobValidToPublish(TranslationProject job, Workspace workspace, List<TranslationProjectAsset>? assets);
    Task<bool> IsAllowSendToTranslation(TranslationProject job, CancellationToken cancellationToken = default);
}
