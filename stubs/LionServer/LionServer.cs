/*
 * Stand-in for the Lion content API, the translation REST server the add-on's workspace points at
 * (RestUrl and OAuthRestUrl), a server that can't be had here. It answers the calls the add-on
 * makes, from what it was sent and keeps in memory: a bearer token for the configured client,
 * providers, jobs, source files (registered, then uploaded by tus 1.0.0 or one multipart post),
 * requests per target language, support assets, submit, approve, reject, complete, archive and the
 * jobs' status updates. On submit it hands the job's files on to the translation platform through
 * GarnoNex (001), as the connector's GarnoNex path does, with the job id as the assets' native id
 * (or, for a request whose source is the job itself, its target native id as the asset's id and
 * native id); the platform's answers reach the site's GarnoNexTranslationProjectsJob on the
 * connector's queue.
 *
 * Run: dotnet run --project stubs/LionServer -- source-account.xml target-account.xml
 * Settings: Urls (default http://127.0.0.1:5090), Lion:ClientId and Lion:ClientSecret (default
 * "connector" and "secret"), Lion:ProviderId and Lion:ProviderName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GarnoNex;
using GarnoNex.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace LionServer
{
    public class LionJob
    {
        public string JobId, Name, ProviderId, SourceLanguage, StatusCode = "NOT_STARTED", ProviderReference;
        public DateTime DueDate;
        public bool Archived;
        public Dictionary<string, (string Name, string SasToken, byte[] Bytes)> Files = new();
        public List<LionRequest> Requests = new();
        public List<JsonNode> SupportAssets = new();
    }

    public class LionRequest
    {
        public string RequestId, SourceNativeId, TargetNativeId, TargetLanguage, FileId, Name, StatusCode = "STARTED";
    }

    public class Server
    {
        private readonly Dictionary<string, LionJob> _jobs = new();
        private readonly List<(string JobId, string StatusCode, DateTime UpdateTime)> _updates = new();
        private readonly HashSet<string> _tokens = new();
        private readonly string _clientId, _clientSecret, _providerId, _providerName, _sourceXml, _targetXml;
        private int _nextId = 1000;

        public IReadOnlyDictionary<string, LionJob> Jobs => _jobs;

        public Server(IConfiguration configuration, string sourceXml, string targetXml)
        {
            _clientId = configuration["Lion:ClientId"] ?? "connector";
            _clientSecret = configuration["Lion:ClientSecret"] ?? "secret";
            _providerId = configuration["Lion:ProviderId"] ?? "1";
            _providerName = configuration["Lion:ProviderName"] ?? "Stand-in provider";
            _sourceXml = sourceXml;
            _targetXml = targetXml;
        }

        private string NextId() { lock (_jobs) return (++_nextId).ToString(); }

        public void Map(WebApplication app)
        {
            app.Use(async (context, next) =>
            {
                var path = context.Request.Path.Value;
                var bearer = context.Request.Headers.Authorization.ToString();
                if (path == "/token" || path.StartsWith("/uploads") || (bearer.StartsWith("Bearer ") && _tokens.Contains(bearer.Substring(7))))
                    await next();
                else
                    context.Response.StatusCode = 401;
            });

            app.MapPost("/token", (HttpRequest request) =>
            {
                var form = request.ReadFormAsync().Result;
                if (form["grant_type"] != "client_credentials" || form["client_id"] != _clientId || form["client_secret"] != _clientSecret)
                    return Results.Json(new Dictionary<string, object> { ["error"] = "invalid_client" }, statusCode: 401);
                var token = Guid.NewGuid().ToString("N");
                lock (_tokens) _tokens.Add(token);
                return Results.Json(new Dictionary<string, object> { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 3600 });
            });

            app.MapGet("/providers", () => Embedded("providers", new[] { new { providerId = _providerId, providerName = _providerName } }));

            app.MapPost("/jobs", (JsonObject body) =>
            {
                var job = new LionJob { JobId = NextId(), Name = (string)body["jobName"], ProviderId = (string)body["providerId"] };
                job.DueDate = body["dueDate"] != null ? body["dueDate"].GetValue<DateTime>() : DateTime.Now.AddDays(7);
                lock (_jobs) _jobs[job.JobId] = job;
                return Update(job, job.StatusCode);
            });
            app.MapGet("/jobs/{id}", (string id) => Find(id, job => JobResult(job)));
            app.MapDelete("/jobs/{id}", (string id) => Find(id, job => { lock (_jobs) _jobs.Remove(id); return Results.Ok(); }));
            app.MapPut("/jobs/{id}/archive", (string id) => Find(id, job => { job.Archived = true; return JobResult(job); }));
            app.MapPut("/jobs/{id}/unarchive", (string id) => Find(id, job => { job.Archived = false; return JobResult(job); }));
            app.MapPut("/jobs/{id}/complete", (string id) => Find(id, job => Update(job, "DELIVERED")));

            app.MapPost("/jobs/{id}/sourcefiles", (string id, string fileName, HttpRequest request) => Find(id, job =>
            {
                var fileId = NextId();
                var sasToken = Guid.NewGuid().ToString("N");
                job.Files[fileId] = (fileName, sasToken, null);
                var baseUrl = request.Scheme + "://" + request.Host + "/uploads/";
                return Results.Json(new { jobId = id, fileId, filename = fileName, filetype = Path.GetExtension(fileName).TrimStart('.'), fmsUploadUrl = baseUrl, fmsSASToken = sasToken, fmsPostMultipartUrl = baseUrl + fileId });
            }));

            // tus 1.0.0: creation names the file by its SAS token, PATCH appends at the offset.
            app.MapPost("/uploads", (HttpRequest request) => FindFile(request, null, (job, fileId) =>
            {
                // Creation here reads neither Upload-Length nor Upload-Defer-Length and sends no
                // Tus-Resumable header, unlike a tus 1.0.0 server, which answers 400 when both
                // length headers are missing and puts Tus-Resumable on every response except
                // OPTIONS.
                job.Files[fileId] = (job.Files[fileId].Name, job.Files[fileId].SasToken, new byte[0]);
                return Results.Created("/uploads/" + fileId, null);
            }));
            app.MapMethods("/uploads/{fileId}", new[] { "PATCH" }, (string fileId, HttpRequest request, HttpResponse response) => FindFile(request, fileId, (job, _) =>
            {
                var file = job.Files[fileId];
                // The body is taken whatever its Content-Type, unlike tus 1.0.0, where a PATCH not
                // sent as application/offset+octet-stream gets 415. An Upload-Offset that differs
                // from the bytes already held gets 409 here, as it does there.
                if (long.Parse(request.Headers["Upload-Offset"]) != file.Bytes.Length) return Results.Conflict();
                var chunk = new MemoryStream();
                request.Body.CopyToAsync(chunk).Wait();
                job.Files[fileId] = (file.Name, file.SasToken, file.Bytes.Concat(chunk.ToArray()).ToArray());
                response.Headers["Upload-Offset"] = job.Files[fileId].Bytes.Length.ToString();
                response.Headers["Tus-Resumable"] = "1.0.0";
                return Results.NoContent();
            }));
            app.MapPost("/uploads/{fileId}", (string fileId, HttpRequest request) => FindFile(request, fileId, (job, _) =>
            {
                var upload = request.ReadFormAsync().Result.Files["file"];
                var bytes = new MemoryStream();
                upload.CopyTo(bytes);
                var file = job.Files[fileId];
                job.Files[fileId] = (file.Name, file.SasToken, bytes.ToArray());
                return Results.Json(new { jobId = job.JobId, fileId, filename = file.Name });
            }));

            app.MapPost("/jobs/{id}/requests/add", (string id, JsonObject body) => Find(id, job =>
            {
                var fileId = (string)body["fmsFileId"];
                if (fileId == null || !job.Files.ContainsKey(fileId) || job.Files[fileId].Bytes == null)
                    return Results.BadRequest("No uploaded file " + fileId + " in job " + id);
                var languages = body["targetNativeLanguageCodes"].AsArray().Select(x => (string)x).ToList();
                var nativeIds = body["targetNativeIds"]?.AsArray().Select(x => (string)x).ToList() ?? new List<string>();
                job.SourceLanguage = (string)body["sourceNativeLanguageCode"];
                var added = languages.Select((language, i) => new LionRequest
                {
                    RequestId = NextId(), TargetLanguage = language, FileId = fileId, Name = (string)body["requestName"], SourceNativeId = (string)body["sourceNativeId"],
                    TargetNativeId = i < nativeIds.Count ? nativeIds[i] : null
                }).ToList();
                job.Requests.AddRange(added);
                return Requests(added);
            }));
            app.MapGet("/jobs/{id}/requests", (string id) => Find(id, job => Requests(job.Requests)));
            app.MapPut("/jobs/{id}/requests/approve", (string id, JsonObject body) => Find(id, job => Requests(SetState(job, body, "FINISHED"))));
            app.MapPut("/jobs/{id}/requests/reject", (string id, JsonObject body) => Find(id, job => Results.Json(SetState(job, body, "ERROR").Select(RequestJson))));

            app.MapPost("/jobs/{id}/supportassets", (string id, JsonObject body) => Find(id, job =>
            {
                var fileId = (string)body["fmsFileId"];
                if (fileId == null || !job.Files.ContainsKey(fileId)) return Results.BadRequest("No file " + fileId + " in job " + id);
                body["supportassetId"] = NextId();
                body["jobId"] = id;
                body["filename"] = job.Files[fileId].Name;
                job.SupportAssets.Add(body);
                return Results.Json(body);
            }));

            app.MapPut("/jobs/{id}/submit", (string id, JsonObject body) => Find(id, job =>
            {
                if (job.Requests.Count == 0) return Results.BadRequest("Job " + id + " has no requests");
                job.ProviderId = (string)body?["providerId"] ?? job.ProviderId;
                if (_sourceXml != null) job.ProviderReference = Forward(job);
                return Update(job, "PENDING_DELIVERY");
            }));

            app.MapGet("/statusupdates", () => Embedded("statusUpdates", _updates.Select(u => new { jobId = u.JobId, statusCode = u.StatusCode, updateTime = u.UpdateTime })));
        }

        /// <summary>
        /// Sends the job's files to the translation platform, one asset per file with the languages
        /// of its requests. A file whose request has the job itself as its source is sent as that
        /// request's target (its target native id is the asset's id and native id); the others are
        /// sent as the job's (the job id is their native id).
        /// </summary>
        private string Forward(LionJob job)
        {
            var garnoNex = new GarnoNexService(new ConsoleLog());
            garnoNex.Connect(_sourceXml, _targetXml);
            var model = new SendProjectModel
            {
                ProjectName = job.Name, JobName = job.Name, EPiServerTranslationProjectID = job.JobId, SourceLanguage = job.SourceLanguage,
                TargetLanguages = job.Requests.Select(r => r.TargetLanguage).Distinct().ToArray(), JobStartDate = DateTime.Now, JobDueDate = job.DueDate
            };
            foreach (var file in job.Requests.GroupBy(r => r.FileId))
            {
                var target = file.First().SourceNativeId == job.JobId ? file.First().TargetNativeId : null;
                model.Assets.Add(new SendProjectAssetModel
                {
                    AssetID = target ?? Guid.NewGuid().ToString("N"), EPiServerPageID = target ?? job.JobId, Name = job.Files[file.Key].Name,
                    FileBytes = job.Files[file.Key].Bytes, TargetLanguages = file.Select(r => r.TargetLanguage).ToArray()
                });
            }
            model.AssetTaskCount = job.Requests.Count;
            return garnoNex.SendProject(model);
        }

        private IResult Find(string id, Func<LionJob, IResult> found)
        {
            LionJob job;
            lock (_jobs) _jobs.TryGetValue(id, out job);
            if (job == null) return Results.NotFound("No job " + id);
            lock (job) return found(job);
        }

        private IResult FindFile(HttpRequest request, string fileId, Func<LionJob, string, IResult> found)
        {
            var sasToken = request.Headers["sastoken"].ToString();
            LionJob job;
            lock (_jobs) job = _jobs.Values.FirstOrDefault(j => j.Files.Any(f => f.Value.SasToken == sasToken && (fileId == null || f.Key == fileId)));
            if (job == null) return Results.StatusCode(403);
            lock (job) return found(job, fileId ?? job.Files.First(f => f.Value.SasToken == sasToken).Key);
        }

        private IResult Update(LionJob job, string statusCode)
        {
            job.StatusCode = statusCode;
            lock (_updates) _updates.Add((job.JobId, statusCode, DateTime.UtcNow));
            return JobResult(job);
        }

        private static List<LionRequest> SetState(LionJob job, JsonObject body, string statusCode)
        {
            var ids = body["requestIds"]?.AsArray().Select(x => (string)x).ToList() ?? new List<string>();
            var requests = job.Requests.Where(r => ids.Contains(r.RequestId)).ToList();
            requests.ForEach(r => r.StatusCode = statusCode);
            return requests;
        }

        private static IResult JobResult(LionJob job) => Results.Json(new { jobId = job.JobId, statusCode = job.StatusCode, providerReference = job.ProviderReference, archived = job.Archived });

        private static object RequestJson(LionRequest r) => new { requestId = r.RequestId, targetNativeId = r.TargetNativeId, targetLanguageCode = r.TargetLanguage, fileId = r.FileId, requestName = r.Name, statusCode = r.StatusCode };

        private static IResult Requests(IEnumerable<LionRequest> requests) => Embedded("requests", requests.Select(RequestJson));

        private static IResult Embedded(string name, object items) => Results.Json(new Dictionary<string, object> { ["_embedded"] = new Dictionary<string, object> { [name] = items } });

        private class ConsoleLog : IMyLogger
        {
            public void LogError(string message) => Console.Error.WriteLine(message);
            public void LogError(string message, Exception exception) => Console.Error.WriteLine(message + ": " + exception);
            public void LogInfo(string message) { }
            public void LogDebug(string message) { }
        }

        /// <summary>Builds the server on the given address; the account files' XML, when given, is where submitted jobs go.</summary>
        public static (WebApplication App, Server Server) Create(string url, string sourceXml = null, string targetXml = null, IDictionary<string, string> settings = null)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Configuration.AddInMemoryCollection(settings ?? new Dictionary<string, string>());
            var app = builder.Build();
            app.Urls.Add(url ?? app.Configuration["Urls"] ?? "http://127.0.0.1:5090");
            var server = new Server(app.Configuration, sourceXml, targetXml);
            server.Map(app);
            return (app, server);
        }

        public static void Main(string[] args)
        {
            var (app, _) = Create(null, args.Length > 1 ? File.ReadAllText(args[0]) : null, args.Length > 1 ? File.ReadAllText(args[1]) : null);
            app.Run();
        }
    }
}
