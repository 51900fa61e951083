/*
 * Shared fixture that points the app's data folder and server address at test-only values and
 * clears MistakeManager's static caches. Parallel runs are off because every test shares these
 * environment variables and static fields.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnglishTrainer.Tests;

/// <summary>
/// %LocalAppData% 指向临时目录；每个测试前清空错题本与统计（含内存中的缓存）
/// </summary>
internal static class TestData
{
    /// <summary>
    /// A new GUID per run keeps the folder apart from other runs.
    /// </summary>
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "EnglishTrainerTests_" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// UpdateChecker 在首次使用时读取 ENGLISHTRAINER_SERVER（MainForm 构造时即用到），故所有测试共用同一个本机地址
    /// </summary>
    public static readonly string Server = FreeLocalServer();

    private static string FreeLocalServer()
    {
        // Port 0 lets the OS pick a free loopback port, which is read and released for the tests'
        // own listener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return $"http://127.0.0.1:{port}";
    }

    public static void Reset()
    {
        // The app's data lands under Dir, at Dir/EnglishTrainer, as the persistence test shows.
        Environment.SetEnvironmentVariable("LocalAppData", Dir);
        Environment.SetEnvironmentVariable("ENGLISHTRAINER_SERVER", Server);
        if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        // Deleting the files alone is not enough; the cached copies would survive.
        ReloadFromDisk();
    }

    /// <summary>丢弃 MistakeManager 的缓存，下次使用时从磁盘重新读取</summary>
    public static void ReloadFromDisk()
    {
        // These names must match MistakeManager's private static fields, or the null-forgiving
        // lookup throws.
        foreach (var name in new[] { "_mistakes", "_stats" })
            typeof(MistakeManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
    }

    /// <summary>
    /// Returns fewer than count words if the bank has too few of six or more letters.
    /// </summary>
    public static List<Word> LongWords(int count) =>
        WordBank.GetAllWords().Where(w => w.WordText.Length >= 6).Take(count).ToList();
}
