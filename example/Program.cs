/*
 * Hosts the report service with Newtonsoft JSON controllers and one configuration that resolves
 * report names to files in the app's Reports folder, else to types.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Telerik.Reporting.Cache.Interfaces;
using Telerik.Reporting.Services.AspNetCore;
using Telerik.Reporting.Services.Engine;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers().AddNewtonsoftJson();
// One shared instance, so every controller gets the same storage.
builder.Services.AddSingleton<IReportServiceConfiguration>(new ReportServiceConfiguration
{
    ReportResolver = new ReportFileResolver(Path.Combine(AppContext.BaseDirectory, "Reports"))
        .AddFallbackResolver(new ReportTypeResolver()),
    Storage = new MemoryStorage()
});

var app = builder.Build();
app.MapControllers();
app.Run();
