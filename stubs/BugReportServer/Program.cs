// Stand-in for the bug-report server that the Setting page's Report a bug posts to. It accepts the
// app's POST of JSON (ApplicationName, Bug) at /API/ReportABug, keeps each report (prints it and
// appends it as a line of JSON to a file) and answers true.
// Settings: --urls (default http://127.0.0.1:5300), --reports <file> (default bug-reports.jsonl).
// The app posts here when BRAVANIA_BUG_REPORT_URL is http://127.0.0.1:5300/API/ReportABug.
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var reports = app.Configuration["reports"] ?? "bug-reports.jsonl";

app.MapPost("/API/ReportABug", (BugReport report) =>
{
    var line = JsonSerializer.Serialize(report);
    Console.WriteLine($"[bug report] {line}");
    File.AppendAllText(reports, line + Environment.NewLine);
    return true;
});

var urls = app.Configuration["urls"] ?? "http://127.0.0.1:5300";
Console.WriteLine($"[bug report] listening on {urls}, reports go to {Path.GetFullPath(reports)}");
app.Run(urls);

record BugReport(string ApplicationName, string Bug);
