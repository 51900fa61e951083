/*
 * Defines the shapes stored in stats.json. The JsonPropertyName attributes fix the keys, and the
 * initializers give a new instance empty containers instead of null.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EnglishTrainer
{
    /// <summary>
    /// 学习统计数据
    /// </summary>
    public class StudyStats
    {
        [JsonPropertyName("totalStudyDays")]
        public int TotalStudyDays { get; set; }

        /// <summary>
        /// RecordStudyDay compares only its date part, so each calendar day is counted once.
        /// </summary>
        [JsonPropertyName("lastStudyDate")]
        public DateTime? LastStudyDate { get; set; }

        [JsonPropertyName("tiers")]
        public Dictionary<string, TierStat> Tiers { get; set; } = new();

        /// <summary>
        /// The comparer makes a newly created set treat words that differ only in case as one word.
        /// </summary>
        [JsonPropertyName("effectiveLearnedWords")]
        public HashSet<string> EffectiveLearnedWords { get; set; } = new(StringComparer.OrdinalIgnoreCase);

        [JsonPropertyName("modes")]
        public Dictionary<string, ModeStat> Modes { get; set; } = new();
    }

    /// <summary>
    /// 按学习类型的统计数据
    /// </summary>
    public class TierStat : IEffectiveStat
    {
        /// <summary>
        /// TierStat and ModeStat carry identical members, so RecordEffectiveCompletion can update
        /// both through IEffectiveStat.
        /// </summary>
        [JsonPropertyName("cumulativeEffectiveDays")]
        public int CumulativeEffectiveDays { get; set; }

        [JsonPropertyName("consecutiveEffectiveDays")]
        public int ConsecutiveEffectiveDays { get; set; }

        [JsonPropertyName("totalCorrect")]
        public int TotalCorrect { get; set; }

        [JsonPropertyName("totalWrong")]
        public int TotalWrong { get; set; }

        [JsonPropertyName("totalLearned")]
        public int TotalLearned { get; set; }

        [JsonPropertyName("lastEffectiveDate")]
        public DateTime? LastEffectiveDate { get; set; }

        /// <summary>
        /// Holds one yyyy-MM-dd string for each day that had a completion.
        /// </summary>
        [JsonPropertyName("effectiveDays")]
        public List<string> EffectiveDays { get; set; } = new();
    }

    /// <summary>
    /// 按测试模式的统计数据
    /// </summary>
    public class ModeStat : IEffectiveStat
    {
        [JsonPropertyName("cumulativeEffectiveDays")]
        public int CumulativeEffectiveDays { get; set; }

        [JsonPropertyName("consecutiveEffectiveDays")]
        public int ConsecutiveEffectiveDays { get; set; }

        [JsonPropertyName("totalCorrect")]
        public int TotalCorrect { get; set; }

        [JsonPropertyName("totalWrong")]
        public int TotalWrong { get; set; }

        [JsonPropertyName("totalLearned")]
        public int TotalLearned { get; set; }

        [JsonPropertyName("lastEffectiveDate")]
        public DateTime? LastEffectiveDate { get; set; }

        [JsonPropertyName("effectiveDays")]
        public List<string> EffectiveDays { get; set; } = new();
    }
}
