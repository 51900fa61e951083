namespace EnglishTrainer;

/// <summary>
/// Manages the local word bank.
/// </summary>
public static partial class WordBank
{
    /// <summary>
    /// Return a copy of all words in the bank.
    /// </summary>
    public static List<Word> GetAllWords()
    {
        return new List<Word>(wordList);
    }

    /// <summary>
    /// Get the total number of words in the bank.
    /// </summary>
    public static int GetWordCount()
    {
        return wordList.Count;
    }

    /// <summary>
    /// Return a copy of the specified number of words, drawn randomly (without replacement).
    /// </summary>
    public static List<Word> GetRandomWords(int count)
    {
        if (count > wordList.Count)
            count = wordList.Count;

        // A negative count gives an empty list.
        return Enumerable.Range(0, wordList.Count)
            .OrderBy(_ => random.Next())
            .Take(count)
            .Select(i => wordList[i])
            .ToList();
    }

    /// <summary>
    /// Generate a today training set: mistakes first, then new words, shuffled.
    /// </summary>
    public static List<Word> GetTodayTrainingSet(int totalTarget, int mistakeCount = 10)
    {
        var mistakes = MistakeManager.GetRandomMistakes(mistakeCount);
        // When mistakes already reach totalTarget, need is zero or negative and no new words are
        // drawn.
        var need = totalTarget - mistakes.Count;

        var excludedWords = new HashSet<string>(
            mistakes.Select(m => m.WordText)
        );

        var newWords = new List<Word>();
        while (newWords.Count < need)
        {
            // Without this exit the loop would never end once every word outside excludedWords is
            // used, so the result can be shorter than totalTarget.
            if (!wordList.Any(w => !excludedWords.Contains(w.WordText)))
                break;

            // Asks for 5 more than still needed, capped at 20, because draws may hit excluded
            // words. With 3 still needed it draws 8, and with 30 it draws 20.
            var batch = GetRandomWords(Math.Min(20, need - newWords.Count + 5));
            foreach (var w in batch)
            {
                if (!excludedWords.Contains(w.WordText) &&
                    !newWords.Any(nw => nw.WordText == w.WordText))
                {
                    newWords.Add(w);
                    excludedWords.Add(w.WordText);
                    if (newWords.Count >= need) break;
                }
            }
        }

        // Combine mistakes + new words, shuffle, trim to target
        var combined = mistakes.Concat(newWords).ToList();
        // Take trims the list when mistakeCount exceeds totalTarget.
        return combined.OrderBy(_ => random.Next()).Take(totalTarget).ToList();
    }

    /// <summary>
    /// Get review words specifically for fixing mistakes.
    /// </summary>
    public static List<Word> GetMistakeReviewWords(int count)
    {
        return MistakeManager.GetRandomMistakes(count);
    }

    /// <summary>
    /// Generate multiple-choice options for a question.
    /// Returns 4 options (1 correct + 3 distractors) shuffled.
    /// </summary>
    public static List<string> GenerateOptions(Word correctWord)
    {
        var correctMeaning = correctWord.Meaning;

        // Get distractor meanings
        var distractors = wordList
            .Select(w => w.Meaning)
            .Where(m => m != correctMeaning)
            .Distinct()
            .OrderBy(_ => random.Next())
            .Take(3)
            .ToList();

        // With fewer than 3 other distinct meanings in the bank, fewer than 4 options are
        // returned.
        var options = new List<string> { correctMeaning };
        options.AddRange(distractors);

        // Shuffle the options
        return options.OrderBy(_ => random.Next()).ToList();
    }
}
