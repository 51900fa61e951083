/*
 * Holds one vocabulary entry bound to the JSON keys word, phonetic and meaning, and builds
 * lowercase fill-in-the-blank views of its spelling. GetBlankedWord hides some or all interior
 * letters chosen from a seed, while GetBlankedWordWithSpaces hides every interior letter and
 * spaces the characters out.
 */
using System.Text.Json.Serialization;

namespace EnglishTrainer;

public class Word
{
    [JsonPropertyName("word")]
    public string WordText { get; set; } = string.Empty;

    [JsonPropertyName("phonetic")]
    public string Phonetic { get; set; } = string.Empty;

    [JsonPropertyName("meaning")]
    public string Meaning { get; set; } = string.Empty;

    /// <summary>
    /// Words of three letters or fewer come back unblanked, and four-letter words hide positions 1
    /// and 2, e.g. "book" gives "b__k"; longer words take blanks only from indices 1 to length-2.
    /// </summary>
    public (string BlankedWord, int[] BlankPositions) GetBlankedWord(bool showAllBlanks = false, int randomSeed = 0)
    {
        if (string.IsNullOrEmpty(WordText))
            return (string.Empty, Array.Empty<int>());

        var word = WordText;
        var length = word.Length;

        if (length <= 3)
            return (word.ToLower(), Array.Empty<int>());

        if (length == 4)
        {
            var positions = new[] { 1, 2 };
            var chars = word.ToCharArray();
            chars[1] = '_';
            chars[2] = '_';
            return (new string(chars).ToLower(), positions);
        }

        var middlePositions = Enumerable.Range(1, length - 2).ToList();
        int blankCount;

        if (showAllBlanks)
        {
            blankCount = middlePositions.Count;
        }
        else
        {
            var random = new Random(randomSeed);
            // Next(2, 4) yields 2 or 3; for a five-letter word the interior holds 3 indices, so 3
            // blanks them all.
            blankCount = random.Next(2, 4);
        }

        if (blankCount > middlePositions.Count)
            blankCount = middlePositions.Count;

        int[] blankPositions;
        if (blankCount == middlePositions.Count)
        {
            blankPositions = middlePositions.ToArray();
        }
        else
        {
            // Reusing the seed makes the shuffle repeatable, so the same seed gives the same
            // blanks.
            var rand = new Random(randomSeed);
            blankPositions = middlePositions.OrderBy(_ => rand.Next()).Take(blankCount).OrderBy(x => x).ToArray();
        }

        var result = new char[length];
        for (int i = 0; i < length; i++)
        {
            result[i] = blankPositions.Contains(i) ? '_' : word[i];
        }

        return (new string(result).ToLower(), blankPositions);
    }

    /// <summary>
    /// Words of one or two letters return lowercased; longer ones keep first and last letters with
    /// one underscore per interior letter, space-separated, e.g. "Apple" gives "a _ _ _ e".
    /// </summary>
    public string GetBlankedWordWithSpaces()
    {
        if (string.IsNullOrEmpty(WordText))
            return string.Empty;

        if (WordText.Length <= 2)
            return WordText.ToLower();

        var firstChar = WordText[0];
        var lastChar = WordText[^1];

        var parts = new List<string> { firstChar.ToString() };
        for (int i = 1; i < WordText.Length - 1; i++)
        {
            parts.Add("_");
        }
        parts.Add(lastChar.ToString());

        return string.Join(" ", parts).ToLower();
    }

    public override string ToString()
    {
        return $"{WordText} /{Phonetic}/ {Meaning}";
    }
}
