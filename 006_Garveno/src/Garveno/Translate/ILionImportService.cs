/*
 * Declares importing a job's assets for one language into a workspace, and OnlyCopy, which takes
 * just the job and the workspace.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.Translate;

public interface ILionImportService
{
    Task ImportContentsOfJobAsync(string lang, List<TranslationProjectAsset> writeableAssets, TranslationProject writeableJob, Workspace workspace, CancellationToken cancellationToken = default);
    Task OnlyCopy(TranslationProject writeableJob, Workspace workspace, CancellationToken cancellationToken);
}
