/*
 * Plays TrainingSession rounds in fill-blank, spell and choice modes over two long words, checking
 * scoring, mistake-book writes and that each word is judged only once. HiddenLetters reads the
 * letters behind the blanks through HiddenIndices, which yields the correct answer for a
 * fill-blank word.
 */
namespace EnglishTrainer.Tests;

public class TrainingSessionTests
{
    public TrainingSessionTests() => TestData.Reset();

    private static string HiddenLetters(TrainingSession s) =>
        new string(s.HiddenIndices.Select(i => s.CurrentWord!.WordText[i]).ToArray());

    [Fact]
    public void FillBlankRound_WrongGoesToMistakeBook_ScoredOnce_RightCountsAsLearned()
    {
        var words = TestData.LongWords(2);
        var session = new TrainingSession();
        session.Initialize(words, 30, TrainingSession.TrainingMode.FillBlank);

        var blanked = session.GetBlankedWord(false);
        // Two or three letters are hidden, each shown as an underscore at its index.
        Assert.InRange(session.HiddenIndices.Length, 2, 3);
        Assert.All(session.HiddenIndices, i => Assert.Equal('_', blanked[i]));
        var right = HiddenLetters(session);
        // Zeros cannot match letters, so this is a sure wrong answer.
        Assert.False(session.SubmitAnswer(new string('0', right.Length)));
        Assert.False(session.SubmitAnswer(right)); // 同一个词只判一次
        Assert.Equal((0, 1), (session.CorrectCount, session.WrongCount));
        var entry = Assert.Single(MistakeManager.GetAllMistakes());
        // A miss copies the word's text, phonetic and meaning into the mistake book.
        Assert.Equal((words[0].WordText, words[0].Phonetic, words[0].Meaning), (entry.WordText, entry.Phonetic, entry.Meaning));

        Assert.True(session.NextWord());
        session.GetBlankedWord(false);
        // Upper-case input is accepted.
        Assert.True(session.SubmitAnswer(HiddenLetters(session).ToUpper()));
        Assert.Equal((1, 1), (session.CorrectCount, session.WrongCount));
        // Correct words are collected in lowercase.
        Assert.Equal(new[] { words[1].WordText.ToLower() }, session.SessionCorrectWords);
        // On the second of two words, progress reads 50.
        Assert.Equal(50, session.GetProgress());
        // Moving past the last word returns false and clears CurrentWord.
        Assert.False(session.NextWord());
        Assert.Null(session.CurrentWord);
    }

    [Fact]
    public void SpellRound_JudgesWholeWord_ExtraKeyKeepsFirstVerdict()
    {
        var words = TestData.LongWords(2);
        var session = new TrainingSession();
        session.Initialize(words, 30, TrainingSession.TrainingMode.Spell);

        // Spell mode compares the whole word without regard to case.
        Assert.True(session.SubmitAnswer(words[0].WordText.ToUpper()));
        // A key after a correct answer keeps the first verdict of true.
        Assert.True(session.SubmitAnswer(words[0].WordText + "x"));
        session.NextWord();
        // A wrong spelling adds one miss to the mistake book.
        Assert.False(session.SubmitAnswer(words[1].WordText.Substring(1) + "x"));
        Assert.Equal((1, 1), (session.CorrectCount, session.WrongCount));
        Assert.Equal(1, MistakeManager.GetWrongCount(words[1].WordText));
    }

    [Fact]
    public void ChoiceRound_OptionsStablePerWord_SecondClickNotScored()
    {
        var words = TestData.LongWords(2);
        var session = new TrainingSession();
        session.Initialize(words, 30, TrainingSession.TrainingMode.Choice);

        // Options are cached per word and rebuilt after NextWord.
        var options = session.GetChoiceOptions();
        Assert.Same(options, session.GetChoiceOptions());
        // Four distinct meanings, one of them correct.
        Assert.Equal(4, options.Distinct().Count());
        Assert.Contains(words[0].Meaning, options);
        Assert.False(session.SubmitChoiceAnswer(options.First(o => o != words[0].Meaning)));
        // Picking the right meaning after a wrong one stays false and is not scored.
        Assert.False(session.SubmitChoiceAnswer(words[0].Meaning));

        session.NextWord();
        Assert.NotSame(options, session.GetChoiceOptions());
        Assert.True(session.SubmitChoiceAnswer(words[1].Meaning));
        Assert.Equal((1, 1), (session.CorrectCount, session.WrongCount));
    }
}
