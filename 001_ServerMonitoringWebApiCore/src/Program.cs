using System;
using System.Data.Entity;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using ServerMonitoring.Stubs.SqlServerStandIn;
using ServerMonitoring.WebApiCore.Services;

// The database is the stand-in SQL Server (stubs/), on the file that settings.ini names.
DbConfiguration.SetConfiguration(new SqlServerStandInConfiguration());

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    // Agents report to <broker>:7778.
    builder.WebHost.UseUrls("http://*:7778");
}

builder.Services.AddControllers();
builder.Services.AddSingleton<IJoinService, JoinService>();

var app = builder.Build();
// The agent's update files: version.txt, install.sh and the agent.tar.gz that install.sh unpacks.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "download")),
    RequestPath = "/download",
    ServeUnknownFileTypes = true
});
app.MapControllers();
app.Run();
