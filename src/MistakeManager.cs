using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EnglishTrainer
{
    #region MistakeEntry Class
 
    public class MistakeEntry
    {
        [JsonPropertyName("word")]
        public string WordText { get; set; } = string.Empty;
 
        [JsonPropertyName("phonetic")]
        public string Phonetic { get; set; } = string.Empty;
 
        [JsonPropertyName("meaning")]
        public string Meaning { get; set; } = string.Empty;
 
        [JsonPropertyName("wrongCount")]
        public int WrongCount { get; set; } = 1;
 
        [JsonPropertyName("lastWrongAt")]
        public DateTime LastWrongAt { get; set; }
 
        [JsonPropertyName("consecutiveCorrect")]
        public int ConsecutiveCorrect { get; set; }

        [JsonPropertyName("reviewCleared")]
        public bool ReviewCleared { get; set; }
 
        [JsonPropertyName("effectiveStreak")]
        public int EffectiveStreak { get; set; }
 
        [JsonPropertyName("mastered")]
        public bool Mastered { get; set; }
 
        [JsonPropertyName("firstLearnedAt")]
        public DateTime FirstLearnedAt { get; set; }
 
        [JsonPropertyName("lastReviewedAt")]
        public DateTime? LastReviewedAt { get; set; }
 
        /// <summary>
        /// 转为 Word
        /// </summary>
        public Word ToWord()
        {
            return new Word
            {
                WordText = WordText,
                Phonetic = Phonetic,
                Meaning = Meaning
            };
        }
    }
    #endregion
}
