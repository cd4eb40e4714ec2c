// Stand-in for the CMS site that loads the add-on: it starts the CMS stand-in with the add-on's
// assemblies, whose initialization module registers the add-on's services (AddGarvenoServices),
// and serves its stores on this machine (setting "Urls", default http://127.0.0.1:5080).
using EPiServer.Hosting;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["Urls"] ?? "http://127.0.0.1:5080");
// As on the CMS site, a registration is resolved when it is used, not checked at start.
builder.Host.UseDefaultServiceProvider(options => options.ValidateOnBuild = false);
builder.Services.AddCms(typeof(Garveno.Translate.Workspace).Assembly, typeof(FenbeRio.Common.Services.GarvenoLogService).Assembly, typeof(Site.StandardPage).Assembly);

var app = builder.Build();
app.UseCms();
app.Run();

public partial class Program
{
}
