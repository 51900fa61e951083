// Stand-in for the maker's update and stats server, for running EnglishTrainer on this machine.
// Usage: dotnet run --project stubs/Server -- <folder> --urls http://127.0.0.1:PORT
//   GET  /{file}  serves a file of <folder> (version_en.txt, englishtrainer.zip, englishtrainer_hash.txt); 404 when absent
//   POST /stats   stores the body as <folder>/stats_<id>.json
using System.Text.Json;

var folder = Path.GetFullPath(args[0]);
var builder = WebApplication.CreateBuilder(args[1..]);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
Console.WriteLine($"serving {folder}");

app.MapGet("/{file}", (string file) =>
{
    var path = Path.Combine(folder, Path.GetFileName(file));
    return File.Exists(path) ? Results.File(path) : Results.NotFound();
});

app.MapPost("/stats", async (HttpRequest request) =>
{
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    var id = JsonDocument.Parse(body).RootElement.GetProperty("id").GetString();
    var path = Path.Combine(folder, $"stats_{Path.GetFileName(id)}.json");
    await File.WriteAllTextAsync(path, body);
    Console.WriteLine($"stats of {id} -> {path}");
    return Results.Ok();
});

app.Run();
