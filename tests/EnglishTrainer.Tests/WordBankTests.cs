/*
 * Checks that today's 30-word set has no repeats and includes unmastered mistakes, and that
 * mastered mistakes leave the review list.
 */
namespace EnglishTrainer.Tests;

public class WordBankTests
{
    public WordBankTests() => TestData.Reset();

    [Fact]
    public void TodayTrainingSet_UnmasteredMistakesFirst_NoRepeats()
    {
        Assert.True(WordBank.GetWordCount() >= 100);
        var missed = TestData.LongWords(3);
        foreach (var w in missed) MistakeManager.RecordMistake(w);
        // Three correct answers mark the third word mastered.
        for (int i = 0; i < 3; i++) MistakeManager.RecordCorrectAny(missed[2].WordText); // 已掌握

        var set = WordBank.GetTodayTrainingSet(30);
        Assert.Equal(30, set.Select(w => w.WordText).Distinct().Count());
        Assert.Contains(set, w => w.WordText == missed[0].WordText);
        Assert.Contains(set, w => w.WordText == missed[1].WordText);
        // Only the two unmastered misses are offered for review.
        Assert.Equal(2, WordBank.GetMistakeReviewWords(10).Count);
        Assert.Equal(20, WordBank.GetRandomWords(20).Distinct().Count());
    }
}
