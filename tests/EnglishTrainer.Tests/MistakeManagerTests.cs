/*
 * Exercises MistakeManager's mistake book, CSV export, study statistics and persistence, each test
 * against a freshly emptied temp data folder. Word matching is case-insensitive, as the mixed-case
 * calls show. Tests call the static methods directly and read results back through its getters.
 * TestData.ReloadFromDisk drops the cached state so later reads must come from the saved JSON.
 */
using System.Text;

namespace EnglishTrainer.Tests;

public class MistakeManagerTests
{
    public MistakeManagerTests() => TestData.Reset();

    /// <summary>
    /// The meaning holds a comma and double quotes so the CSV export has to quote and escape it.
    /// </summary>
    private static readonly Word Sample = new() { WordText = "Abandon", Phonetic = "əˈbændən", Meaning = "v. 放弃, \"抛弃\"" };

    [Fact]
    public void MistakeBook_MasteryAtThree_NewMistakeResets_EffectiveCorrectClearsDueReview()
    {
        MistakeManager.RecordMistake(Sample);
        MistakeManager.RecordCorrectAny("abandon");
        MistakeManager.RecordCorrectAny("ABANDON");
        // One miss followed by two correct answers leaves the word due for review; the third
        // correct answer marks it mastered.
        Assert.Single(MistakeManager.GetDueForReview());
        MistakeManager.RecordCorrectAny("abandon");
        Assert.True(MistakeManager.GetAllMistakes()[0].Mastered);
        Assert.Empty(MistakeManager.GetUnmasteredMistakes());

        // A new miss on a mastered word raises WrongCount to 2 and resets the streak and mastery,
        // so random picks include it again.
        MistakeManager.RecordMistake(Sample);
        var entry = MistakeManager.GetAllMistakes()[0];
        Assert.Equal((2, 0, false), (entry.WrongCount, entry.ConsecutiveCorrect, entry.Mastered));
        Assert.Equal("Abandon", Assert.Single(MistakeManager.GetRandomMistakes(10)).WordText);

        // An effective correct answer takes the word off the due list but leaves it unmastered,
        // and stores it as learned in lowercase.
        MistakeManager.RecordEffectiveCorrect("abandon");
        Assert.Empty(MistakeManager.GetDueForReview());
        Assert.Single(MistakeManager.GetUnmasteredMistakes());
        Assert.Contains("abandon", MistakeManager.GetStats().EffectiveLearnedWords);
    }

    [Fact]
    public void DeleteIsCaseInsensitive_ClearAllEmptiesBook()
    {
        MistakeManager.RecordMistake(Sample);
        MistakeManager.RecordMistake(new Word { WordText = "budget", Meaning = "n. 预算" });
        // Delete uses a different case from the stored word.
        MistakeManager.DeleteMistake("ABANDON");
        Assert.Equal("budget", Assert.Single(MistakeManager.GetAllMistakes()).WordText);
        MistakeManager.ClearAll();
        Assert.Empty(MistakeManager.GetAllMistakes());
        // After clearing, a word that is not in the book reads a wrong count of 0.
        Assert.Equal(0, MistakeManager.GetWrongCount("budget"));
    }

    [Fact]
    public void ExportCsv_HeaderQuotedRowsAndBom()
    {
        MistakeManager.RecordMistake(Sample);
        var path = Path.Combine(TestData.Dir, "out.csv");
        MistakeManager.ExportMistakesToCSV(path);

        var bytes = File.ReadAllBytes(path);
        // The file must begin with the UTF-8 byte order mark.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
        var lines = File.ReadAllLines(path, Encoding.UTF8);
        Assert.Equal("单词,音标,中文释义,错误次数,最后错误时间,连续答对,状态", lines[0]);
        // Every field is quoted and inner quotes are doubled, so "抛弃" becomes ""抛弃"".
        Assert.StartsWith("\"Abandon\",\"əˈbændən\",\"v. 放弃, \"\"抛弃\"\"\",\"1\",\"", lines[1]);
        Assert.EndsWith("\"0\",\"未掌握\"", lines[1]);
        // Export into a missing folder throws rather than creating it.
        Assert.Throws<DirectoryNotFoundException>(() => MistakeManager.ExportMistakesToCSV(Path.Combine(TestData.Dir, "no", "x.csv")));
    }

    [Fact]
    public void Stats_StudyDayOncePerDay_EffectiveDaysConsecutiveOrBroken()
    {
        // Two calls on the same day count as one study day.
        MistakeManager.RecordStudyDay();
        MistakeManager.RecordStudyDay();
        var stats = MistakeManager.GetStats();
        Assert.Equal((1, DateTime.Today), (stats.TotalStudyDays, stats.LastStudyDate));

        var words = new List<string> { "a", "b", "c" };
        // Two completions on one day add their totals, 2+3 correct, 1+0 wrong and 3+3 words
        // learned, but count a single effective day.
        MistakeManager.RecordEffectiveCompletion(30, TrainingSession.TrainingMode.Spell, 2, 1, words);
        MistakeManager.RecordEffectiveCompletion(30, TrainingSession.TrainingMode.Spell, 3, 0, words);
        // stats was fetched before these calls and still shows their effect, so these asserts rely
        // on GetStats handing back the live cached object.
        var tier = stats.Tiers["30"];
        Assert.Equal((1, 1, 5, 1, 6), (tier.CumulativeEffectiveDays, tier.ConsecutiveEffectiveDays, tier.TotalCorrect, tier.TotalWrong, tier.TotalLearned));
        Assert.Equal(new[] { DateTime.Today.ToString("yyyy-MM-dd") }, stats.Modes["Spell"].EffectiveDays);

        tier.LastEffectiveDate = DateTime.Today.AddDays(-1);            // 昨天学过：连续
        stats.Modes["Spell"].LastEffectiveDate = DateTime.Today.AddDays(-2); // 中断一天：重新计
        // The tier continues its streak, 1 to 2; the mode's streak restarts at 1 while its
        // cumulative count still reaches 2.
        MistakeManager.RecordEffectiveCompletion(30, TrainingSession.TrainingMode.Spell, 1, 0, words);
        Assert.Equal((2, 2), (tier.CumulativeEffectiveDays, tier.ConsecutiveEffectiveDays));
        Assert.Equal((2, 1), (stats.Modes["Spell"].CumulativeEffectiveDays, stats.Modes["Spell"].ConsecutiveEffectiveDays));
    }

    [Fact]
    public void Data_SurvivesReload_UnreadableFileIsEmpty()
    {
        MistakeManager.RecordMistake(Sample);
        MistakeManager.RecordStudyDay();
        MistakeManager.RecordEffectiveCompletion(50, TrainingSession.TrainingMode.Choice, 4, 1, new List<string> { "x" });

        // With the cache dropped, every value below must be read back from disk.
        TestData.ReloadFromDisk();
        var entry = Assert.Single(MistakeManager.GetAllMistakes());
        Assert.Equal((Sample.WordText, Sample.Meaning, 1), (entry.WordText, entry.Meaning, entry.WrongCount));
        var stats = MistakeManager.GetStats();
        Assert.Equal((1, 4), (stats.TotalStudyDays, stats.Modes["Choice"].TotalCorrect));
        Assert.Equal(1, stats.Tiers["50"].CumulativeEffectiveDays);

        // Corrupt JSON loads as an empty book instead of throwing.
        File.WriteAllText(Path.Combine(TestData.Dir, "EnglishTrainer", "mistakes.json"), "{ broken");
        TestData.ReloadFromDisk();
        Assert.Empty(MistakeManager.GetAllMistakes());
    }
}
