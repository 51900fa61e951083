/*
 * Keeps the mistake book and the study statistics as two JSON files in the learner profile
 * directory. Each file is loaded lazily into a static field on first access and written back after
 * every change. RecordMistake adds or bumps an entry and resets its streaks. RecordCorrectAny
 * builds the streak toward mastery. RecordEffectiveCorrect marks an entry cleared and counts the
 * word as learned. The Get methods derive sorted, filtered or shuffled views from the same
 * in-memory list.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EnglishTrainer
{
    #region MistakeEntry Class
 
    /// <summary>
    /// One word in the mistake book. The JsonPropertyName attributes fix the camelCase keys used in
    /// mistakes.json.
    /// </summary>
    public class MistakeEntry
    {
        [JsonPropertyName("word")]
        public string WordText { get; set; } = string.Empty;
 
        [JsonPropertyName("phonetic")]
        public string Phonetic { get; set; } = string.Empty;
 
        [JsonPropertyName("meaning")]
        public string Meaning { get; set; } = string.Empty;
 
        /// <summary>
        /// Starts at 1 because an entry is only created by a wrong answer.
        /// </summary>
        [JsonPropertyName("wrongCount")]
        public int WrongCount { get; set; } = 1;
 
        [JsonPropertyName("lastWrongAt")]
        public DateTime LastWrongAt { get; set; }
 
        [JsonPropertyName("consecutiveCorrect")]
        public int ConsecutiveCorrect { get; set; }

        /// <summary>
        /// Set by RecordEffectiveCorrect and cleared by RecordMistake. GetDueForReview skips
        /// entries where it is true.
        /// </summary>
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

    #region MistakeManager Class

    /// <summary>
    /// 错题本与学习统计：mistakes.json 与 stats.json，与 learner.json 同目录
    /// </summary>
    public static class MistakeManager
    {
        static readonly string Dir = LearnerProfile.Dir;
        static readonly string MistakesFile = Path.Combine(Dir, "mistakes.json");
        static readonly string StatsFile = Path.Combine(Dir, "stats.json");
        static readonly Random random = new();

        static List<MistakeEntry>? _mistakes;
        static StudyStats? _stats;

        /// <summary>
        /// Loaded on first use. A missing or unreadable file makes Load return null, and an empty
        /// list is used instead, which the next save then writes out.
        /// </summary>
        static List<MistakeEntry> Mistakes => _mistakes ??= Load<List<MistakeEntry>>(MistakesFile) ?? new();
        static StudyStats Stats => _stats ??= Load<StudyStats>(StatsFile) ?? new();

        /// <summary>
        /// Returns null both when the file is absent and when reading or parsing throws.
        /// </summary>
        static T? Load<T>(string file) where T : class
        {
            try
            {
                if (File.Exists(file))
                    return JsonSerializer.Deserialize<T>(File.ReadAllText(file));
            }
            catch { }
            return null; // 文件不存在或无法读取时视为空
        }

        /// <summary>
        /// Creates the directory if needed and writes indented JSON. Exceptions are swallowed, so
        /// after a failed write the change exists only in memory.
        /// </summary>
        static void Save<T>(string file, T data)
        {
            try
            {
                if (!Directory.Exists(Dir)) Directory.CreateDirectory(Dir);
                var opts = new JsonSerializerOptions { WriteIndented = true };
                File.WriteAllText(file, JsonSerializer.Serialize(data, opts));
            }
            catch { }
        }

        static void SaveMistakes() => Save(MistakesFile, Mistakes);
        static void SaveStats() => Save(StatsFile, Stats);

        /// <summary>
        /// Matches case-insensitively, so Apple and APPLE share one entry. Returns the first match,
        /// or null if there is none.
        /// </summary>
        static MistakeEntry? Find(string word) =>
            Mistakes.FirstOrDefault(m => string.Equals(m.WordText, word, StringComparison.OrdinalIgnoreCase));

        #region 错题本

        /// <summary>
        /// 记录一次答错：新词加入错题本，已有的错误次数 +1；连续答对清零
        /// </summary>
        public static void RecordMistake(Word word)
        {
            var now = DateTime.Now;
            var entry = Find(word.WordText);
            if (entry == null)
            {
                entry = new MistakeEntry { WordText = word.WordText, Phonetic = word.Phonetic, Meaning = word.Meaning, FirstLearnedAt = now };
                Mistakes.Add(entry);
            }
            else
            {
                entry.WrongCount++;
            }
            // For example, the first wrong answer creates WrongCount = 1 and a second raises it to
            // 2. Either way both streaks drop to 0 and Mastered and ReviewCleared become false, so
            // the word is due again.
            entry.LastWrongAt = now;
            entry.ConsecutiveCorrect = 0;
            entry.EffectiveStreak = 0;
            entry.Mastered = false;
            entry.ReviewCleared = false;
            SaveMistakes();
        }

        /// <summary>
        /// 任意一次答对：连续答对 +1，达到 3 次即为已掌握
        /// </summary>
        public static void RecordCorrectAny(string word)
        {
            // Words never answered wrongly have no entry and are ignored. After a mistake, three
            // correct answers take ConsecutiveCorrect through 1, 2 and 3, and the third sets
            // Mastered. Any later mistake resets it.
            var entry = Find(word);
            if (entry == null) return;
            entry.ConsecutiveCorrect++;
            entry.LastReviewedAt = DateTime.Now;
            if (entry.ConsecutiveCorrect >= 3) entry.Mastered = true;
            SaveMistakes();
        }

        /// <summary>
        /// 完成一轮后答对的单词：计入已学单词，错题标记为已复习
        /// </summary>
        public static void RecordEffectiveCorrect(string word)
        {
            // The word counts as learned even when it has no mistake entry. The set ignores
            // repeats.
            Stats.EffectiveLearnedWords.Add(word);
            SaveStats();
            var entry = Find(word);
            if (entry == null) return;
            entry.EffectiveStreak++;
            entry.ReviewCleared = true;
            SaveMistakes();
        }

        public static int GetWrongCount(string word) => Find(word)?.WrongCount ?? 0;

        public static List<MistakeEntry> GetAllMistakes() =>
            Mistakes.OrderByDescending(m => m.LastWrongAt).ToList();

        public static List<MistakeEntry> GetUnmasteredMistakes() =>
            GetAllMistakes().Where(m => !m.Mastered).ToList();

        /// <summary>
        /// Shuffles by ordering on random keys, then takes up to count words. A count above the
        /// number available returns them all, and zero or less returns none.
        /// </summary>
        public static List<Word> GetRandomMistakes(int count) =>
            GetUnmasteredMistakes().OrderBy(_ => random.Next()).Take(count).Select(m => m.ToWord()).ToList();

        /// <summary>
        /// 待复习：未掌握且尚未在完成的一轮中答对的错题
        /// </summary>
        public static List<Word> GetDueForReview() =>
            GetUnmasteredMistakes().Where(m => !m.ReviewCleared).Select(m => m.ToWord()).ToList();

        public static void DeleteMistake(string word)
        {
            Mistakes.RemoveAll(m => string.Equals(m.WordText, word, StringComparison.OrdinalIgnoreCase));
            SaveMistakes();
        }

        public static void ClearAll()
        {
            Mistakes.Clear();
            SaveMistakes();
        }

        /// <summary>
        /// 导出为 CSV（UTF-8 带 BOM，Excel 可正确显示中文）
        /// </summary>
        public static void ExportMistakesToCSV(string path)
        {
            // Wraps every field in quotes and doubles any embedded quotes, so a"b becomes "a""b"
            // and commas inside a field stay intact. Numbers use invariant formatting.
            static string Q(object v) => "\"" + Convert.ToString(v, CultureInfo.InvariantCulture)!.Replace("\"", "\"\"") + "\"";
            var sb = new StringBuilder();
            sb.AppendLine("单词,音标,中文释义,错误次数,最后错误时间,连续答对,状态");
            foreach (var m in GetAllMistakes())
            {
                sb.AppendLine(string.Join(",", new object[] {
                    m.WordText, m.Phonetic, m.Meaning, m.WrongCount, m.LastWrongAt.ToString("yyyy-MM-dd HH:mm"),
                    m.ConsecutiveCorrect, m.Mastered ? "已掌握" : "未掌握" }.Select(Q)));
            }
            // Unlike Save, this write is not wrapped in try, so errors reach the caller.
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
        }

        #endregion

        #region 学习统计

        public static StudyStats GetStats() => Stats;

        /// <summary>
        /// 记录学习日：每个自然日只计一次
        /// </summary>
        public static void RecordStudyDay()
        {
            // A null LastStudyDate is never equal to today, so the first call counts day 1.
            if (Stats.LastStudyDate?.Date == DateTime.Today) return;
            Stats.TotalStudyDays++;
            Stats.LastStudyDate = DateTime.Today;
            SaveStats();
        }

        /// <summary>
        /// 记录完成的一轮（按词数档位与测试模式）
        /// </summary>
        public static void RecordEffectiveCompletion(int totalTarget, TrainingSession.TrainingMode mode,
            int correct, int wrong, List<string> wordTexts)
        {
            // Tiers are keyed by the target word count as a string, and modes by the enum name.
            // Missing entries are created on first use.
            var key = totalTarget.ToString();
            if (!Stats.Tiers.TryGetValue(key, out var tier)) Stats.Tiers[key] = tier = new TierStat();
            if (!Stats.Modes.TryGetValue(mode.ToString(), out var modeStat)) Stats.Modes[mode.ToString()] = modeStat = new ModeStat();
            var today = DateTime.Today;
            // Both stats get the same update through IEffectiveStat. The totals grow on every
            // call, but the day counters change only on the first completion of a day.
            foreach (IEffectiveStat s in new IEffectiveStat[] { tier, modeStat })
            {
                s.TotalCorrect += correct;
                s.TotalWrong += wrong;
                s.TotalLearned += wordTexts.Count;
                if (s.LastEffectiveDate?.Date == today) continue;
                s.EffectiveDays.Add(today.ToString("yyyy-MM-dd"));
                s.CumulativeEffectiveDays++;
                // For example, if the last effective date was yesterday with a streak of 4, the
                // streak becomes 5. A gap of two or more days, or no earlier date, restarts it at
                // 1.
                s.ConsecutiveEffectiveDays = s.LastEffectiveDate?.Date == today.AddDays(-1) ? s.ConsecutiveEffectiveDays + 1 : 1;
                s.LastEffectiveDate = today;
            }
            SaveStats();
        }

        #endregion
    }

    /// <summary>
    /// TierStat 与 ModeStat 共有的有效天数与答题统计
    /// </summary>
    public interface IEffectiveStat
    {
        int CumulativeEffectiveDays { get; set; }
        int ConsecutiveEffectiveDays { get; set; }
        int TotalCorrect { get; set; }
        int TotalWrong { get; set; }
        int TotalLearned { get; set; }
        DateTime? LastEffectiveDate { get; set; }
        List<string> EffectiveDays { get; set; }
    }
    #endregion
}
