/*
 * Drives a translation job, identified by an integer id, through its life cycle: send, import,
 * publish, cancel, clone, create, archive and delete. Sending, importing, publishing, cancelling
 * and deleting are async; cloning, creating and archiving run synchronously.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Garveno.Translate;

public interface ILionJobService
{
    Task SendJobAsync(int jobId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A null lang is the default for both import and publish.
    /// </summary>
    Task ImportJobAsync(int jobId, string lang = null, CancellationToken cancellationToken = default);
    Task PublishJobAsync(int jobId, string lang = null, CancellationToken cancellationToken = default);
    Task CancelJobAsync(int jobId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Clone and create return a ResultModel instead of throwing on the outcome type.
    /// </summary>
    ResultModel CloneJob(int jobId, string jobName, string creator);
    ResultModel CreateJob(string entity, string creator);
    void ArchiveJobs(ListArchiveParams data);
    void ArchiveJob(ArchiveParam job);
    Task DeleteJobAsync(int jobId);
    Task DeleteJobsAsync(ListJobsDto data);
}
