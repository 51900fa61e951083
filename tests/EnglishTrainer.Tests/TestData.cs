using System.Reflection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnglishTrainer.Tests;

/// <summary>
/// %LocalAppData% 指向临时目录；每个测试前清空错题本与统计（含内存中的缓存）
/// </summary>
internal static class TestData
{
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "EnglishTrainerTests_" + Guid.NewGuid().ToString("N"));

    public static void Reset()
    {
        Environment.SetEnvironmentVariable("LocalAppData", Dir);
        if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        ReloadFromDisk();
    }

    /// <summary>丢弃 MistakeManager 的缓存，下次使用时从磁盘重新读取</summary>
    public static void ReloadFromDisk()
    {
        foreach (var name in new[] { "_mistakes", "_stats" })
            typeof(MistakeManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
    }

    public static List<Word> LongWords(int count) =>
        WordBank.GetAllWords().Where(w => w.WordText.Length >= 6).Take(count).ToList();
}
