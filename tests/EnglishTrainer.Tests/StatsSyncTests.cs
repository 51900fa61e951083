/*
 * Starts an HttpListener on TestData.Server, the address the app reads from ENGLISHTRAINER_SERVER,
 * and checks that StatsSync.SyncNow posts one JSON body to /stats holding the learner's id, name
 * and stats.
 */
using System.Net;
using System.Text.Json;

namespace EnglishTrainer.Tests;

public class StatsSyncTests
{
    public StatsSyncTests() => TestData.Reset();

    [Fact]
    public async Task SyncNow_PostsLearnerIdNameAndStats()
    {
        using var listener = new HttpListener();
        listener.Prefixes.Add(TestData.Server + "/");
        listener.Start();

        var learner = LearnerProfile.Create("小明");
        MistakeManager.RecordStudyDay();
        // SyncNow runs on the thread pool so the test can accept its request meanwhile.
        var sync = Task.Run(StatsSync.SyncNow);

        var received = listener.GetContextAsync();
        // Fails after 15 seconds instead of hanging when no request arrives.
        Assert.Same(received, await Task.WhenAny(received, Task.Delay(15000)));
        var context = await received;
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        // Closing the response lets SyncNow complete before it is awaited.
        context.Response.Close();
        await sync;

        Assert.Equal(("POST", "/stats"), (context.Request.HttpMethod, context.Request.Url!.AbsolutePath));
        var json = JsonDocument.Parse(body).RootElement;
        Assert.Equal(learner.Id, json.GetProperty("id").GetString());
        Assert.Equal("小明", json.GetProperty("name").GetString());
        // Property names in the posted JSON are camelCase.
        Assert.Equal(1, json.GetProperty("stats").GetProperty("totalStudyDays").GetInt32());
    }
}
