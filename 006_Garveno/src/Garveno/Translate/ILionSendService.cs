/*
 * Declares sending a job with its workspace, cancellable through a token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.Translate;

public interface ILionSendService
{
    Task SendJobAndRequestToCapiAsync(TranslationProject writeableJob, Workspace workspace, CancellationToken cancellationToken);
}
