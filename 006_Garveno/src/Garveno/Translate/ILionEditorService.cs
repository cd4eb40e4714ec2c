/*
 * Declares the job calls: clone, create, archive and delete jobs, and add content data to a
 * project. LionJobService forwards all of them except AddContentToProject.
 */
using System.Threading.Tasks;
using EPiServer.Core;

namespace Garveno.Translate;

public interface ILionEditorService
{
    ResultModel CloneJob(int jobId, string jobName, string creator);
    ResultModel CreateJob(int jobId, string jobName, string creator);
    void ArchiveJobs(ListArchiveParams data);
    void ArchiveJob(ArchiveParam job);
    Task DeleteJobAsync(int jobId);
    Task DeleteJobsAsync(ListJobsDto data);
    void AddContentToProject(int projectId, ContentData contentData);
}
