/*
 * Runs the vocabulary training loop on the main form. The start, review and mistake-book handlers
 * each replace `session` with a new TrainingSession and call UpdateUI, which renders the current
 * word for fill-blank, spell or choice mode. Key presses reach HandleBlankInput or
 * HandleSpellInput, and choice buttons get fresh handlers for each word. Answer and skip paths
 * call AutoMoveNext, whose single shared timer later advances the session and either re-renders or
 * calls FinishTraining. FinishTraining records results through MistakeManager, resets the controls
 * and starts a background StatsSync.
 */
namespace EnglishTrainer
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Speech.Synthesis;
    using System.Windows.Forms;

    public partial class MainForm : Form
    {

        /// <summary>
        /// Handlers replace this instance rather than reset it, and every handler reads whichever
        /// instance is current when it runs.
        /// </summary>
        private TrainingSession session = new TrainingSession();
        /// <summary>
        /// One shared Random supplies the shuffle keys in BtnStart_Click.
        /// </summary>
        private readonly Random random = new Random();

    // UI 控件字段在 MainForm.Designer.cs 中定义（cmbCount、cardPanel、btnOptionsA 等），布局在 MainForm.Layout.cs，勿在此重复声明。

    private readonly List<char> _userFillIn = new List<char>();  // 已填入的字母列表
    /// <summary>
    /// Grows and shrinks together with _userFillIn, so entry i always belongs to the i-th typed
    /// letter.
    /// </summary>
    private readonly List<int> _filledPositions = new List<int>(); // 每个已填字母对应的原始位置
    private string _blankedOriginalDisplay = "";              // 空白后的原始显示字符串（含"_"）
    private readonly List<char> _spellInput = new List<char>();    // 拼写模式中已输入的字母
    /// <summary>
    /// At most one advance is pending at a time: AutoMoveNext disposes any previous timer before
    /// creating a new one, and stop and close stop it.
    /// </summary>
    private System.Windows.Forms.Timer? _pendingTimer;  // 统一的延迟定时器，防止竞态

    /// <summary>
    /// KeyPreview lets the form see key presses before the focused child control, so letters reach
    /// MainForm_KeyDown even while a button has focus. The update check is started without awaiting
    /// it.
    /// </summary>
    public MainForm()
    {
        KeyPreview = true;
        InitializeComponents();
        InitializeSpeech();

        KeyDown += MainForm_KeyDown;
        Load += MainForm_Load;
        UpdateChecker.CheckForUpdateAsync(); // 检查更新
    }

    #region Event Handlers

    /// <summary>
    /// These fields keep the handlers currently attached to the option buttons so they can be
    /// detached later; UpdateUI replaces them for each choice word and ResetUI clears them.
    /// </summary>
    private EventHandler? _choiceHandlerA;
    private EventHandler? _choiceHandlerB;
    private EventHandler? _choiceHandlerC;
    private EventHandler? _choiceHandlerD;

    private void BtnStart_Click(object? sender, EventArgs e)
    {
        // Count comes from the item text before the first space, so "30 词" gives 30; no selection,
        // a parse failure or a value of zero or less gives 50.
        int count = int.TryParse(cmbCount.SelectedItem?.ToString()?.Split(' ')[0], out int c) && c > 0 ? c : 50;

        string modeStr = cmbMode.SelectedItem?.ToString() ?? "填空模式";
        // Mode is chosen by display text; any text outside the two named cases becomes FillBlank.
        session = new TrainingSession
        {
            Mode = modeStr switch
            {
                "拼写模式" => TrainingSession.TrainingMode.Spell,
                "选择模式" => TrainingSession.TrainingMode.Choice,
                _ => TrainingSession.TrainingMode.FillBlank
            }
        };

        var allWords = WordBank.GetAllWords();
        // Words are shuffled by random sort keys and the first count are taken; if the bank holds
        // fewer words, Take simply returns all of them.
        var words = allWords.OrderBy(_ => random.Next()).Take(count).ToList();
        session.Initialize(words, count, session.Mode);

        // Controls that would start or reconfigure another session stay disabled until ResetUI.
        btnStart.Enabled = false;
        btnStop.Enabled = true;
        cmbCount.Enabled = false;
        cmbMode.Enabled = false;
        btnReview.Enabled = false;
        lblMode.Text = "模式: " + modeStr;

        isChoiceMode = session.Mode == TrainingSession.TrainingMode.Choice;
        pnlChoiceOptions.Visible = isChoiceMode;

        UpdateUI();
    }

    private void BtnStop_Click(object? sender, EventArgs e)
    {
        // Stopping the pending timer keeps a queued advance from firing against the fresh session.
        _pendingTimer?.Stop();
        session = new TrainingSession();
        ResetUI();
    }

    private void BtnSkip_Click(object? sender, EventArgs e)
    {
        if (session.CurrentWord == null) return;

        var word = session.CurrentWord!;

        lblFeedback.Text = $"跳过: {word.WordText}";
        lblFeedback.ForeColor = Color.FromArgb(149, 165, 166);

        // Skipping submits no answer; it only shows the word and advances after 800 ms.
        AutoMoveNext(800);
    }

    private void BtnMistakeBook_Click(object? sender, EventArgs e)
    {
        // A new session starts only when MistakeForm closes with OK and a non-empty word list in
        // its Tag. That session uses fill-blank mode over every returned word.
        using var mistakeForm = new MistakeForm();
        var result = mistakeForm.ShowDialog(this);
        if (result == DialogResult.OK && mistakeForm.Tag is List<Word> mistakes && mistakes.Count > 0)
        {
            session = new TrainingSession();
            session.Initialize(mistakes, mistakes.Count, TrainingSession.TrainingMode.FillBlank);
            session.CountsTowardStats = false; // 错题复习不计入模式统计
            UpdateUI();
        }
    }

    private void BtnStats_Click(object? sender, EventArgs e)
    {
        new StatsForm().ShowDialog(this);
    }

    private void BtnReview_Click(object? sender, EventArgs e)
    {
        // With nothing due only the status text changes, and the current session stays as it was.
        var dueWords = MistakeManager.GetDueForReview();
        if (dueWords.Count == 0)
        {
            lblStatus.Text = "当前无需复习";
            return;
        }

        session = new TrainingSession
        {
            Words = dueWords,
            Mode = TrainingSession.TrainingMode.FillBlank
        };
        session.Initialize(dueWords, dueWords.Count, session.Mode);
        session.CountsTowardStats = false; // 待复习练习不计入模式统计

        btnStart.Enabled = false;
        btnStop.Enabled = true;
        cmbCount.Enabled = false;
        cmbMode.Enabled = false;
        lblMode.Text = "模式: 复习模式";
        lblStatus.Text = $"复习模式 — {dueWords.Count} 个待复习单词";

        // Review always uses fill-blank mode, so the option panel is hidden.
        isChoiceMode = false;
        pnlChoiceOptions.Visible = false;

        UpdateUI();
    }

    /// <summary>
    /// Only the label follows the selection; the session mode is read from the combo box when
    /// training starts.
    /// </summary>
    private void CmbMode_SelectedIndexChanged(object? sender, EventArgs e)
    {
        string modeStr = cmbMode.SelectedItem?.ToString() ?? "填空模式";
        lblMode.Text = "模式: " + modeStr;
    }

    private void PlayWordPronunciation()
    {
        if (session.CurrentWord == null || speechSynthesizer == null) return;
        try
        {
            // Cancelling queued speech first keeps repeated clicks from piling up; speech errors
            // are swallowed.
            speechSynthesizer.SpeakAsyncCancelAll();
            speechSynthesizer.SpeakAsync(session.CurrentWord.WordText);
        }
        catch { }
    }

    private void MainForm_KeyDown(object? sender, KeyEventArgs e)
    {
        if (session.CurrentWord == null) return;

        if (session.Mode == TrainingSession.TrainingMode.Spell)
        {
            HandleSpellInput(e);
            return;
        }

        // Choice mode ignores keys because its answers arrive through the option buttons.
        if (session.Mode != TrainingSession.TrainingMode.FillBlank) return;

        HandleBlankInput(e);
    }

    /// <summary>
    /// Accepts A–Z plus Backspace and Delete, and once every blank is filled only deletion is
    /// accepted. The i-th letter goes to HiddenIndices[i]: with indices 2 and 4, typing "p" fills
    /// position 2, typing "e" fills position 4, and "pe" is submitted.
    /// </summary>
    private void HandleBlankInput(KeyEventArgs e)
    {
        if (e.KeyCode < Keys.A || e.KeyCode > Keys.Z)
            if (e.KeyCode != Keys.Back && e.KeyCode != Keys.Delete) return;
        if (_userFillIn.Count >= session.HiddenIndices.Length &&
            e.KeyCode != Keys.Back && e.KeyCode != Keys.Delete) return;

        if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
        {
            if (_userFillIn.Count > 0)
            {
                _userFillIn.RemoveAt(_userFillIn.Count - 1);
                if (_filledPositions.Count > 0) _filledPositions.RemoveAt(_filledPositions.Count - 1);
                RefreshDisplayFromFillIn();
            }
            return;
        }

        // Key codes A to Z equal the uppercase character codes, so the cast gives 'A'..'Z', which
        // is then lowered.
        char input = char.ToLower((char)e.KeyCode);
        _userFillIn.Add(input);
        _filledPositions.Add(session.HiddenIndices[_userFillIn.Count - 1]);

        RefreshDisplayFromFillIn();

        // The answer is submitted automatically when the last blank is filled; no confirm key is
        // involved.
        if (_userFillIn.Count == session.HiddenIndices.Length)
        {
            string userAnswer = new string(_userFillIn.ToArray());
            if (session.SubmitAnswer(userAnswer))
            {
                lblFeedback.Text = "✓ 正确！";
                lblFeedback.ForeColor = Color.FromArgb(46, 204, 113);
                // A correct answer moves on after 800 ms, while a wrong one waits 1500 ms so the
                // shown answer can be read.
                AutoMoveNext(800);
            }
            else
            {
                lblFeedback.Text = $"✗ 错误！正确答案: {session.CurrentWord!.WordText.ToLower()}";
                lblFeedback.ForeColor = Color.FromArgb(231, 76, 60);
                AutoMoveNext(1500);
            }
        }
    }

    /// <summary>
    /// The display is rebuilt from the untouched blanked string each time, so a deleted letter's
    /// slot falls back to its underscore.
    /// </summary>
    private void RefreshDisplayFromFillIn()
    {
        if (session.CurrentWord == null || session.HiddenIndices.Length == 0 || string.IsNullOrEmpty(_blankedOriginalDisplay))
            return;

        char[] chars = _blankedOriginalDisplay.ToCharArray();
        for (int i = 0; i < _filledPositions.Count; i++)
        {
            int pos = _filledPositions[i];
            if (pos >= 0 && pos < chars.Length)
                chars[pos] = _userFillIn[i];
        }
        lblWord.Text = new string(chars);
    }

    /// <summary>
    /// In spell mode the whole word is typed from the start. Deletion is checked before the letter
    /// filter so Backspace still works. Typing "c" for "cat" shows "c__", and the answer is
    /// submitted once the typed count reaches the word length.
    /// </summary>
    private void HandleSpellInput(KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
        {
            if (_spellInput.Count > 0)
            {
                _spellInput.RemoveAt(_spellInput.Count - 1);
                lblWord.Text = new string('_', session.CurrentWord!.WordText.Length);
                // 回填已输入字母
                char[] chars = session.CurrentWord.WordText.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    if (i < _spellInput.Count)
                        chars[i] = _spellInput[i];
                    else
                        chars[i] = '_';
                }
                lblWord.Text = new string(chars).ToLower();
            }
            return;
        }

        if (e.KeyCode < Keys.A || e.KeyCode > Keys.Z) return;

        char input = char.ToLower((char)e.KeyCode);
        _spellInput.Add(input);

        if (_spellInput.Count >= session.CurrentWord!.WordText.Length)
        {
            string userAnswer = new string(_spellInput.ToArray());
            bool isCorrect = session.SubmitAnswer(userAnswer);

            if (isCorrect)
            {
                lblFeedback.Text = "✓ 正确！";
                lblFeedback.ForeColor = Color.FromArgb(46, 204, 113);
                AutoMoveNext(800);
            }
            else
            {
                lblFeedback.Text = $"✗ 错误！正确答案: {session.CurrentWord!.WordText.ToLower()}";
                lblFeedback.ForeColor = Color.FromArgb(231, 76, 60);
                AutoMoveNext(1500);
            }
        }
        else
        {
            // Shows the typed prefix followed by underscores for the untyped remainder.
            char[] display = new char[session.CurrentWord.WordText.Length];
            for (int i = 0; i < display.Length; i++)
            {
                if (i < _spellInput.Count)
                    display[i] = _spellInput[i];
                else
                    display[i] = '_';
            }
            lblWord.Text = new string(display).ToLower();
        }
    }

    #endregion

    #region UI Management

    /// <summary>
    /// Returns every control to the idle state and clears all input buffers, but leaves `session`
    /// for the caller to replace. Choice handlers are detached so closures over an old word cannot
    /// fire.
    /// </summary>
    private void ResetUI()
    {
        btnStart.Text = "▶ 开始训练";
        btnStart.BackColor = Color.FromArgb(46, 204, 113);
        btnStart.Enabled = true;
        btnStop.Enabled = false;
        cmbCount.Enabled = true;
        cmbMode.Enabled = true;
        btnReview.Enabled = true;
        lblStatus.Text = "点击「开始训练」开始学习";
        lblPhonetic.Text = "/.../ ";
        lblMeaning.Text = "请开始训练";
        lblFeedback.Text = "";
        progressBar.Value = 0;
        lblCorrect.Text = "正确: 0";
        lblWrong.Text = "错误: 0";
        lblWordNumber.Text = "第 0 / 100 词";
        lblWord.Visible = false;
        lblWord.Text = "";
        _userFillIn.Clear();
        _filledPositions.Clear();
        _spellInput.Clear();

        // 解绑选择模式事件处理器（防止事件泄漏）
        if (_choiceHandlerA != null) { btnOptionsA.Click -= _choiceHandlerA; _choiceHandlerA = null; }
        if (_choiceHandlerB != null) { btnOptionsB.Click -= _choiceHandlerB; _choiceHandlerB = null; }
        if (_choiceHandlerC != null) { btnOptionsC.Click -= _choiceHandlerC; _choiceHandlerC = null; }
        if (_choiceHandlerD != null) { btnOptionsD.Click -= _choiceHandlerD; _choiceHandlerD = null; }

        pnlChoiceOptions.Visible = false;
        btnSkip.Visible = true;
        btnSpeak.Visible = true;
    }


    /// <summary>
    /// Renders the current word for the session's mode and refreshes the counters; without a
    /// current word nothing changes.
    /// </summary>
    private void UpdateUI()
    {
        if (session.CurrentWord == null) return;

        var word = session.CurrentWord;

        if (session.Mode == TrainingSession.TrainingMode.Spell)
        {
            lblPhonetic.Text = "/ " + word.Phonetic + " /";
            lblMeaning.Text = word.Meaning;
            _spellInput.Clear();
            _filledPositions.Clear();
            lblWord.Text = new string('_', word.WordText.Length);
            lblWord.Visible = true;
        }
        else if (session.Mode == TrainingSession.TrainingMode.Choice)
        {
            // Choice mode shows the word itself and asks for its meaning among the options.
            lblWord.Text = word.WordText.ToLower();
            lblWord.Visible = true;
            lblPhonetic.Text = "/ " + word.Phonetic + " /";
            lblMeaning.Text = "请选择正确释义";

            var options = session.GetChoiceOptions();
            var letters = new[] { "A", "B", "C", "D" };
            var buttons = new[] { btnOptionsA, btnOptionsB, btnOptionsC, btnOptionsD };

            // 移除旧处理器
            if (_choiceHandlerA != null) { btnOptionsA.Click -= _choiceHandlerA; _choiceHandlerA = null; }
            if (_choiceHandlerB != null) { btnOptionsB.Click -= _choiceHandlerB; _choiceHandlerB = null; }
            if (_choiceHandlerC != null) { btnOptionsC.Click -= _choiceHandlerC; _choiceHandlerC = null; }
            if (_choiceHandlerD != null) { btnOptionsD.Click -= _choiceHandlerD; _choiceHandlerD = null; }

            for (int i = 0; i < options.Count && i < buttons.Length; i++)
            {
                buttons[i].Text = letters[i] + ". " + options[i];
                // Each handler captures its own copy of the option, so each button submits its own
                // text.
                string capturedOpt = options[i];

                EventHandler handler = (s, e) =>
                {
                    if (session.SubmitChoiceAnswer(capturedOpt))
                    {
                        lblFeedback.Text = "✓ 正确！";
                        lblFeedback.ForeColor = Color.FromArgb(46, 204, 113);
                        AutoMoveNext(800);
                    }
                    else
                    {
                        // The correct letter is found from the position of the word's meaning in
                        // the options list.
                        int correctIdx = options.IndexOf(word.Meaning);
                        lblFeedback.Text = $"✗ 错误！正确答案: {letters[correctIdx]}. {word.Meaning}";
                        lblFeedback.ForeColor = Color.FromArgb(231, 76, 60);
                        AutoMoveNext(1800);
                    }
                    // Re-rendering right away updates the counters for this answer; the word
                    // itself changes only when the timer fires.
                    UpdateUI();
                };

                buttons[i].Click += handler;
                if (i == 0) _choiceHandlerA = handler;
                else if (i == 1) _choiceHandlerB = handler;
                else if (i == 2) _choiceHandlerC = handler;
                else if (i == 3) _choiceHandlerD = handler;
            }
        }
        else
        {
            // Buffers are cleared before a new blanked word is drawn, so no letters carry over
            // from the previous word.
            _userFillIn.Clear();
            _filledPositions.Clear();

            var (easy, hard) = GetDifficulty(word);
            var blanked = session.GetBlankedWord(easy);

            // 显示小写且保留"_"
            lblWord.Text = blanked.ToLower();
            _blankedOriginalDisplay = lblWord.Text; // 小写+"_"，用于后续替换
            lblWord.Visible = true;

            // ===== 自动检测已掌握：空白数为 0 时无法用键盘输入，自动判对 =====
            int blankCount = session.HiddenIndices.Length;
            // SubmitAnswer is never called on this path, so the correct count and records are
            // updated directly. The method then returns before the progress refresh and advances
            // after 500 ms.
            if (blankCount == 0)
            {
                lblFeedback.Text = "✓ 已掌握！";
                lblFeedback.ForeColor = Color.FromArgb(46, 204, 113);
                session.CorrectCount++;
                MistakeManager.RecordStudyDay();
                MistakeManager.RecordCorrectAny(word.WordText);
                session.SessionCorrectWords.Add(word.WordText.ToLower());
                AutoMoveNext(500);
                return;
            }

            lblMeaning.Text = $"{word.Meaning}  （填入 {blankCount} 个字母）";
            lblPhonetic.Text = "/ " + word.Phonetic + " /";
        }

        // Progress is clamped to the bar's maximum of 100.
        progressBar.Value = (int)Math.Min(100, session.GetProgress());
        lblCorrect.Text = $"正确: {session.CorrectCount}";
        lblWrong.Text = $"错误: {session.WrongCount}";
        // CurrentIndex is zero-based, so 1 is added for display.
        lblWordNumber.Text = $"第 {session.CurrentIndex + 1} / {session.Words.Count} 词";
    }

    #endregion

    /// <summary>
    /// Three or more recorded wrong answers give (true, true), so a word missed twice gets (false,
    /// false); UpdateUI passes only the first flag to GetBlankedWord.
    /// </summary>
    private (bool easyBlank, bool hardBlank) GetDifficulty(Word word)
    {
        int wrongCount = MistakeManager.GetWrongCount(word.WordText);
        if (wrongCount >= 3)
            return (true, true);

        return (false, false);
    }

    /// <summary>
    /// Works as a one-shot delay: each call cancels any pending timer, so only the latest delay
    /// takes effect. The tick handler disposes its own timer before advancing and runs on the UI
    /// thread, so it may touch controls.
    /// </summary>
    private void AutoMoveNext(int delayMs)
    {
        _pendingTimer?.Stop();
        _pendingTimer?.Dispose();
        _pendingTimer = new System.Windows.Forms.Timer { Interval = delayMs };
        _pendingTimer.Tick += (s, e) =>
        {
            _pendingTimer?.Stop();
            _pendingTimer?.Dispose();
            _pendingTimer = null;
            // A false return means no words remain, which ends the training.
            if (session.NextWord())
                UpdateUI();
            else
                FinishTraining();
        };
        _pendingTimer.Start();
    }

    /// <summary>
    /// Only sessions that count toward stats record a completed round, but correct words are
    /// recorded for every session. Forty correct and ten wrong give a rate of 80.0%.
    /// </summary>
    private void FinishTraining()
    {
        // 按"轮"计入历史（错题复习不计入）
        if (session != null && session.CountsTowardStats)
        {
            var wordTexts = session.Words.ConvertAll(w => w.WordText.ToLowerInvariant());
            MistakeManager.RecordEffectiveCompletion(
                session.TotalTarget, session.Mode, session.CorrectCount, session.WrongCount, wordTexts);
        }

        if (session != null)
        {
            foreach (var wt in session.SessionCorrectWords)
                MistakeManager.RecordEffectiveCorrect(wt);
        }

        // The rate is computed before ResetUI, and the status is written after it, because ResetUI
        // overwrites the status label.
        double rate = session.CorrectCount + session.WrongCount > 0
            ? (double)session.CorrectCount / (session.CorrectCount + session.WrongCount) * 100
            : 0;
        ResetUI();
        lblStatus.Text = $"训练完成！正确率: {rate:F1}%  ({session.CorrectCount}/{session.CorrectCount + session.WrongCount})";

        // 训练结束后触发一次异步同步（静默，不弹窗）
        try
        {
            // The sync runs on the thread pool without being awaited; the try block only covers
            // scheduling it.
            _ = System.Threading.Tasks.Task.Run(() => StatsSync.SyncNow());
        }
        catch { }
    }

    private void MainForm_Load(object? sender, EventArgs e)
    {
        EnsureLearner();
    }

    /// <summary>
    /// On first run the user is asked for a name, and a cancelled or blank entry leaves no profile.
    /// The label is refreshed either way.
    /// </summary>
    private void EnsureLearner()
    {
        if (LearnerProfile.Load() == null)
        {
            var name = ShowLearnerDialog("首次使用，请输入你的名字", "");
            if (!string.IsNullOrWhiteSpace(name))
                LearnerProfile.Create(name);
        }
        UpdateLearnerLabel();
    }

    private void LblLearner_Click(object? sender, EventArgs e)
    {
        var profile = LearnerProfile.Load();
        var name = ShowLearnerDialog("切换学习者 / 修改名字", profile?.Name ?? "");
        if (string.IsNullOrWhiteSpace(name)) return;
        // A name equal to the current one, ignoring case, changes nothing; any other name creates
        // a new profile.
        if (profile != null && string.Equals(profile.Name, name, StringComparison.OrdinalIgnoreCase))
            return;
        LearnerProfile.Create(name); // 新名字 = 新学习者
        UpdateLearnerLabel();
    }

    private void UpdateLearnerLabel()
    {
        var p = LearnerProfile.Load();
        lblLearner.Text = (!string.IsNullOrEmpty(p?.Name))
            ? "👤 " + p!.Name + " · 点击切换"
            : "👤 未设置 · 点击设置";
    }

    /// <summary>
    /// Shows a modal name prompt and returns the trimmed text on OK, or null on cancel or a blank
    /// entry. AcceptButton and CancelButton map Enter and Esc to those results.
    /// </summary>
    private string? ShowLearnerDialog(string title, string initial)
    {
        using var form = new Form
        {
            Text = title,
            Size = new Size(360, 170),
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            StartPosition = FormStartPosition.CenterParent,
            Font = new Font("Microsoft YaHei", 11F)
        };
        var lbl = new Label { Text = "名字：", Location = new Point(20, 22), Size = new Size(60, 25) };
        var txt = new TextBox { Text = initial, Location = new Point(80, 20), Size = new Size(240, 25) };
        var ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(120, 92), Size = new Size(90, 32) };
        var cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(225, 92), Size = new Size(90, 32) };
        form.Controls.AddRange(new Control[] { lbl, txt, ok, cancel });
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        // Focus and selection are applied on Shown, once the text box is visible.
        form.Shown += (s, e) => { txt.SelectAll(); txt.Focus(); };
        var result = form.ShowDialog(this);
        if (result == DialogResult.OK)
        {
            var n = txt.Text.Trim();
            return string.IsNullOrEmpty(n) ? null : n;
        }
        return null;
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // Every resize re-runs the layout, including the resizes raised during
        // InitializeComponents.
        AdjustLayout();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The timer is stopped and disposed first, so no advance can tick while the form closes,
        // and the synthesizer is released.
        _pendingTimer?.Stop();
        _pendingTimer?.Dispose();
        speechSynthesizer?.Dispose();
        base.OnFormClosing(e);
    }
    }
}
