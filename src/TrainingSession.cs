/*
 * Runs one training round over a fixed list of words. The caller calls Initialize, then for each
 * word gets a blanked word or choice options, submits an answer, and calls NextWord. Score counts
 * each word once: the first verdict is cached and returned unchanged for later submissions, and
 * only that first verdict updates the counters and MistakeManager. ResetCurrentWord clears this
 * per-word state on Initialize and on every advance.
 */
namespace EnglishTrainer;

/// <summary>
/// 一轮训练（填空 / 拼写 / 选择）：出词、判分、进度
/// </summary>
public class TrainingSession
{
    public enum TrainingMode { FillBlank, Spell, Choice }

    private static readonly Random random = new();
    private bool? _verdict;               // 当前单词的判定结果，每个单词只计分一次
    private List<string>? _choiceOptions; // 当前单词的选项，每个单词只生成一次

    public TrainingMode Mode { get; set; }
    public List<Word> Words { get; set; } = new();
    public int TotalTarget { get; private set; }
    public int CurrentIndex { get; private set; }
    public Word? CurrentWord => CurrentIndex < Words.Count ? Words[CurrentIndex] : null;
    public int CorrectCount { get; set; }
    public int WrongCount { get; set; }
    public HashSet<string> SessionCorrectWords { get; } = new();
    public bool CountsTowardStats { get; set; } = true;
    public int[] HiddenIndices { get; private set; } = Array.Empty<int>();

    public void Initialize(List<Word> words, int count, TrainingMode mode)
    {
        // If fewer words are supplied than count, Words is shorter while TotalTarget keeps the
        // requested count. GetProgress uses Words.Count.
        Words = words.Take(count).ToList();
        TotalTarget = count;
        Mode = mode;
        CurrentIndex = 0;
        CorrectCount = 0;
        WrongCount = 0;
        SessionCorrectWords.Clear();
        ResetCurrentWord();
    }

    /// <summary>
    /// 当前单词挖空（每次随机），挖空位置存入 HiddenIndices
    /// </summary>
    public string GetBlankedWord(bool showAllBlanks)
    {
        if (CurrentWord == null) return string.Empty;
        // A fresh seed is used on every call, so calling again gives a different blanking and
        // replaces HiddenIndices. SubmitAnswer checks against the latest call.
        var (blanked, positions) = CurrentWord.GetBlankedWord(showAllBlanks, random.Next());
        HiddenIndices = positions;
        return blanked;
    }

    /// <summary>
    /// 填空模式：按 HiddenIndices 顺序填入的字母；拼写模式：整个单词
    /// </summary>
    public bool SubmitAnswer(string answer)
    {
        var word = CurrentWord;
        if (word == null) return false;
        // For example, "apple" with HiddenIndices [1, 3] expects "pl", the letters taken in index
        // order.
        var expected = Mode == TrainingMode.FillBlank
            ? new string(HiddenIndices.Select(i => word.WordText[i]).ToArray())
            : word.WordText;
        return Score(string.Equals(answer, expected, StringComparison.OrdinalIgnoreCase));
    }

    public List<string> GetChoiceOptions()
    {
        if (CurrentWord == null) return new List<string>();
        // The ??= keeps the first generated list, so repeated calls for the same word return the
        // same options in the same order.
        return _choiceOptions ??= WordBank.GenerateOptions(CurrentWord);
    }

    public bool SubmitChoiceAnswer(string meaning)
    {
        if (CurrentWord == null) return false;
        // This is an exact, case-sensitive comparison, unlike the case-insensitive check in
        // SubmitAnswer.
        return Score(meaning == CurrentWord.Meaning);
    }

    /// <summary>
    /// For example, index 3 of 10 words gives 30.0. It reaches 100 only after NextWord moves past
    /// the last word.
    /// </summary>
    public double GetProgress() => Words.Count == 0 ? 0 : CurrentIndex * 100.0 / Words.Count;

    public bool NextWord()
    {
        // The index stops at Words.Count, where CurrentWord becomes null and NextWord returns
        // false.
        if (CurrentIndex < Words.Count) CurrentIndex++;
        ResetCurrentWord();
        return CurrentWord != null;
    }

    private bool Score(bool correct)
    {
        if (_verdict.HasValue) return _verdict.Value; // 已判过：不重复计分
        _verdict = correct;
        var word = CurrentWord!;
        MistakeManager.RecordStudyDay();
        if (correct)
        {
            CorrectCount++;
            MistakeManager.RecordCorrectAny(word.WordText);
            // Words are stored lowercased, so the same word in different letter case is kept only
            // once.
            SessionCorrectWords.Add(word.WordText.ToLower());
        }
        else
        {
            WrongCount++;
            MistakeManager.RecordMistake(word);
        }
        return correct;
    }

    private void ResetCurrentWord()
    {
        _verdict = null;
        _choiceOptions = null;
        HiddenIndices = Array.Empty<int>();
    }
}
