/*
 * Builds the endpoint URLs for the remote API; all but the job-creation URL need a job id.
 */
namespace Garveno.Translate;

public interface ICapiUrlService
{
    string GetPostJobUrl();
    string GetPostRequestUrl(string jobId);
    string GetPostSupportAssetUrl(string jobId);
    string GetPutSubmitJobUrl(string jobId);
    string GetPutApproveRequestUrl(string jobId);
}
