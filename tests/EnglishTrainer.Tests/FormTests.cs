/*
 * Drives MainForm and StatsForm through their own private event handlers and fields, reached by
 * reflection, so a whole training flow runs without a user. Each test starts from TestData.Reset,
 * so the mistake book and stats begin empty. Type turns each letter into a key-down event on the
 * form. The main form test chains a review round, a finished regular round and a stopped round on
 * one form, so each step sees the state the previous one left.
 */
using System.Reflection;

namespace EnglishTrainer.Tests;

/// <summary>
/// 通过 MainForm / StatsForm 自身的事件处理走一遍流程（需要 X 显示，CI 用 xvfb-run）
/// </summary>
public class FormTests
{
    public FormTests() => TestData.Reset();

    /// <summary>
    /// The null-forgiving operator means a misspelled handler name fails the test with a null
    /// reference instead of being skipped.
    /// </summary>
    private static object? Call(object form, string method, params object?[] args) =>
        form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, args);

    private static T Field<T>(object form, string name) =>
        (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;

    private static void Type(MainForm form, string letters)
    {
        // The key is Keys.A plus the letter's offset, so 'C' lowers to 'c' and gives Keys.A + 2,
        // which is Keys.C.
        foreach (var c in letters)
            Call(form, "MainForm_KeyDown", null, new KeyEventArgs(Keys.A + (char.ToLower(c) - 'a')));
    }

    [Fact]
    public void MainForm_ReviewAfterThreeMisses_FinishShowsAccuracy_RoundRecorded_StopEndsRound()
    {
        var word = TestData.LongWords(1)[0];
        // Three misses put the word in the mistake book before the form is built, so the review
        // button has it to show.
        for (int i = 0; i < 3; i++) MistakeManager.RecordMistake(word);
        using var form = new MainForm();
        try
        {
            MainFormRounds(form, word);
        }
        finally
        {
            Field<System.Windows.Forms.Timer?>(form, "_pendingTimer")?.Stop(); // 未停止的定时器会让测试进程挂起
        }
    }

    private static void MainFormRounds(MainForm form, Word word)
    {
        Call(form, "BtnReview_Click", null, EventArgs.Empty);
        var text = word.WordText.ToLower();
        // In review every inner letter is blank: for "budget" the label reads "b____t", length
        // minus two underscores.
        Assert.Equal(text[0] + new string('_', text.Length - 2) + text[text.Length - 1], Field<Label>(form, "lblWord").Text);
        // Typing just the hidden inner letters, "udge" for "budget", completes the word.
        Type(form, text.Substring(1, text.Length - 2));
        Assert.Equal("✓ 正确！", Field<Label>(form, "lblFeedback").Text);
        Call(form, "FinishTraining");
        Assert.Equal("训练完成！正确率: 100.0%  (1/1)", Field<Label>(form, "lblStatus").Text);
        Assert.Empty(MistakeManager.GetStats().Tiers); // 复习不计入统计
        // The correct review answer also clears the word from the due list.
        Assert.Empty(MistakeManager.GetDueForReview());

        // Finishing a regular round at once, with nothing answered, still records an effective day
        // for the 50-word tier and a FillBlank mode entry.
        Call(form, "BtnStart_Click", null, EventArgs.Empty);
        Call(form, "FinishTraining");
        Assert.Equal(1, MistakeManager.GetStats().Tiers["50"].CumulativeEffectiveDays);
        Assert.True(MistakeManager.GetStats().Modes.ContainsKey("FillBlank"));

        // One wrong key and then Stop: the session has no current word, the feedback timer is off
        // and the status returns to the start prompt.
        Call(form, "BtnStart_Click", null, EventArgs.Empty);
        Type(form, "q");
        Call(form, "BtnStop_Click", null, EventArgs.Empty);
        Assert.Null(Field<TrainingSession>(form, "session").CurrentWord);
        Assert.False(Field<System.Windows.Forms.Timer?>(form, "_pendingTimer")?.Enabled ?? false);
        Assert.Equal("点击「开始训练」开始学习", Field<Label>(form, "lblStatus").Text);
    }

    [Fact]
    public void StatsForm_ShowsSummaryAndRowPerTierAndMode()
    {
        // One study day, one learned word and a Choice round of 3 right and 1 wrong over four
        // words should give one row per tier and per mode, with 3 of 4 shown as 75.0%.
        MistakeManager.RecordStudyDay();
        MistakeManager.RecordEffectiveCorrect("budget");
        MistakeManager.RecordEffectiveCompletion(30, TrainingSession.TrainingMode.Choice, 3, 1, new List<string> { "a", "b", "c", "d" });
        using var form = new StatsForm();

        // The summary is read as the last label inside the form's first control.
        var summary = form.Controls[0].Controls.OfType<Label>().Last().Text;
        Assert.Equal($"学习天数: 1    最后学习: {DateTime.Today:yyyy-MM-dd}    已学单词: 1", summary);
        var rows = form.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>()
            .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToList();
        Assert.Equal(new[] { "30 词|1|1|3|1|4|75.0%", "选择模式|1|1|3|1|4|75.0%" }, rows);
    }
}
