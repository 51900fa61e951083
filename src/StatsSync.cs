/*
 * Posts the learner's id, name and current stats as JSON to the /stats endpoint under
 * UpdateChecker.HttpsBaseUrl. The call blocks for up to 15 seconds. It returns quietly when no
 * learner is set, ignores the response status, and swallows every exception.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace EnglishTrainer;

/// <summary>
/// 学习统计同步：把学习者与统计数据发送到服务器（静默，失败忽略）
/// </summary>
public static class StatsSync
{
    public static void SyncNow()
    {
        try
        {
            var learner = LearnerProfile.Load();
            if (learner == null) return; // 未设置学习者，无可同步

            var body = JsonSerializer.Serialize(new { id = learner.Id, name = learner.Name, stats = MistakeManager.GetStats() });
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            using var content = new StringContent(body, Encoding.UTF8, "application/json");
            client.PostAsync($"{UpdateChecker.HttpsBaseUrl}/stats", content).GetAwaiter().GetResult().Dispose();
        }
        catch { }
    }
}
