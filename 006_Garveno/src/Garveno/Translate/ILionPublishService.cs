/*
 * Declares publishing a job's assets for one language in a workspace, with an optional
 * cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.Translate;

public interface ILionPublishService
{
    Task PublishContentsOfJobAsync(string lang, List<TranslationProjectAsset> writeableAssets, TranslationProject writeableJob, Workspace workspace, CancellationToken cancellationToken = default);
}
