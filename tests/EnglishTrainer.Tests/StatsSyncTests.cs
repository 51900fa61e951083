using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace EnglishTrainer.Tests;

public class StatsSyncTests
{
    public StatsSyncTests() => TestData.Reset();

    [Fact]
    public async Task SyncNow_PostsLearnerIdNameAndStats()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("ENGLISHTRAINER_SERVER", $"http://127.0.0.1:{port}");
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();

        var learner = LearnerProfile.Create("小明");
        MistakeManager.RecordStudyDay();
        var sync = Task.Run(StatsSync.SyncNow);

        var context = await listener.GetContextAsync();
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        context.Response.Close();
        await sync;

        Assert.Equal(("POST", "/stats"), (context.Request.HttpMethod, context.Request.Url!.AbsolutePath));
        var json = JsonDocument.Parse(body).RootElement;
        Assert.Equal(learner.Id, json.GetProperty("id").GetString());
        Assert.Equal("小明", json.GetProperty("name").GetString());
        Assert.Equal(1, json.GetProperty("stats").GetProperty("totalStudyDays").GetInt32());
    }
}
