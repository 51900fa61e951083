/*
 * Builds the main window's controls in code and places them on screen. InitializeComponents
 * creates the toolbar, the word card, the four-button choice panel, the speak/skip panel and the
 * bottom status bar. It assigns them to the fields declared in the designer part and wires their
 * events to handlers in MainForm.cs. InitializeSpeech sets up an optional speech synthesizer.
 * AdjustLayout runs from OnResize and stacks the middle blocks top to bottom with fixed heights,
 * stretched to the client width, so most middle controls have no position or size until it runs.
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
        /// Creates every control and adds it to the form. The constructor calls it before
        /// InitializeSpeech and before any handler can run, because until it runs the control
        /// fields hold only their null placeholders.
        /// </summary>
        private void InitializeComponents()
        {
            // The version from AppVersion.Current appears both in the window caption and in the
            // toolbar title label below.
            Text = $"专转本英语词汇填空特训 v{AppVersion.Current}";
            Size = new Size(900, 700);
            MinimumSize = new Size(700, 550);
            StartPosition = FormStartPosition.CenterScreen;
            // The form opens maximized; Size and MinimumSize only matter once the user restores
            // it, and the window can then never shrink below 700 by 550.
            WindowState = FormWindowState.Maximized;
            BackColor = Color.FromArgb(248, 249, 250);
            Font = new Font("Microsoft YaHei", 10F);
            // Font scaling sizes controls relative to the form font set on the previous line.
            AutoScaleMode = AutoScaleMode.Font;

            // The toolbar is docked at the top with height 50, and AdjustLayout starts the middle
            // content at y 60, just below it.
            toolbarPanel = new Panel { Dock = DockStyle.Top, Height = 50, BackColor = Color.FromArgb(52, 152, 219), Margin = new Padding(0) };

            var lblTitle = new Label
            {
                Text = $"专转本英语词汇填空特训 v{AppVersion.Current}",
                Font = new Font("Microsoft YaHei", 14F, FontStyle.Bold),
                ForeColor = Color.White,
                Location = new Point(20, 12),
                Size = new Size(300, 26)
            };

            cmbMode = new ComboBox
            {
                Location = new Point(340, 12),
                Size = new Size(100, 26),
                Font = new Font("Microsoft YaHei", 9F),
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.White
            };
            // These exact texts are matched in BtnStart_Click's switch; any text that matches no
            // case there makes the session fall back to fill-blank mode.
            cmbMode.Items.Add("填空模式");
            cmbMode.Items.Add("拼写模式");
            cmbMode.Items.Add("选择模式");
            cmbMode.SelectedIndex = 0;
            cmbMode.SelectedIndexChanged += CmbMode_SelectedIndexChanged;

            cmbCount = new ComboBox
            {
                Location = new Point(450, 12),
                Size = new Size(64, 26),
                Font = new Font("Microsoft YaHei", 9F),
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.White
            };
            // BtnStart_Click parses the number before the first space, so every item must keep the
            // number-space-unit form; "70 词" gives 70.
            cmbCount.Items.Add("30 词");
            cmbCount.Items.Add("50 词");
            cmbCount.Items.Add("70 词");
            cmbCount.Items.Add("100 词");
            // Index 1 preselects "50 词", the same count BtnStart_Click uses when parsing fails.
            cmbCount.SelectedIndex = 1;

            btnStart = new Button { Text = "▶ 开始训练", Location = new Point(540, 10), Size = new Size(100, 30),
                BackColor = Color.FromArgb(46, 204, 113), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold) };
            btnStart.FlatAppearance.BorderSize = 0;
            btnStart.Click += BtnStart_Click;

            // Stop starts disabled; BtnStart_Click and BtnReview_Click enable it, and ResetUI
            // disables it again.
            btnStop = new Button { Text = "■ 停止", Location = new Point(650, 10), Size = new Size(90, 30),
                BackColor = Color.FromArgb(149, 165, 166), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Microsoft YaHei", 9F), Enabled = false };
            btnStop.FlatAppearance.BorderSize = 0;
            btnStop.Click += BtnStop_Click;

            btnMistakeBook = new Button { Text = "📝 错题本", Location = new Point(760, 10), Size = new Size(90, 30),
                BackColor = Color.FromArgb(155, 89, 182), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Microsoft YaHei", 9F) };
            btnMistakeBook.FlatAppearance.BorderSize = 0;
            btnMistakeBook.Click += BtnMistakeBook_Click;

            btnStats = new Button { Text = "📊 统计", Location = new Point(860, 10), Size = new Size(70, 30),
                BackColor = Color.FromArgb(241, 196, 15), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Microsoft YaHei", 9F) };
            btnStats.FlatAppearance.BorderSize = 0;
            btnStats.Click += BtnStats_Click;

            btnReview = new Button { Text = "🔄 待复习", Location = new Point(940, 10), Size = new Size(60, 30),
                BackColor = Color.FromArgb(231, 76, 60), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Microsoft YaHei", 9F) };
            btnReview.FlatAppearance.BorderSize = 0;
            btnReview.Click += BtnReview_Click;

            // Toolbar children keep the absolute positions given here; AdjustLayout never moves
            // them, so they do not follow the window width.
            toolbarPanel.Controls.AddRange(new Control[] { lblTitle, cmbMode, cmbCount, btnStart, btnStop, btnMistakeBook, btnStats, btnReview });

            // The status label and the panels created after it get no location here; AdjustLayout
            // positions and sizes them.
            lblStatus = new Label
            {
                Text = "点击「开始训练」开始学习",
                Font = new Font("Microsoft YaHei", 11F, FontStyle.Bold),
                ForeColor = Color.FromArgb(52, 73, 94),
                TextAlign = ContentAlignment.MiddleCenter
            };

            cardPanel = new Panel { BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };

            lblPhonetic = new Label
            {
                Text = "/.../ ",
                Font = new Font("Times New Roman", 18F, FontStyle.Italic),
                ForeColor = Color.FromArgb(127, 140, 141),
                TextAlign = ContentAlignment.MiddleCenter
            };

            lblMeaning = new Label
            {
                Text = "请开始训练",
                Font = new Font("Microsoft YaHei", 16F),
                ForeColor = Color.FromArgb(52, 73, 94),
                TextAlign = ContentAlignment.MiddleCenter
            };

            // The word label stays hidden until UpdateUI shows a word, and ResetUI hides it again.
            lblWord = new Label
            {
                Text = "",
                Font = new Font("Consolas", 48F, FontStyle.Bold),
                ForeColor = Color.FromArgb(44, 62, 80),
                TextAlign = ContentAlignment.MiddleCenter,
                Visible = false
            };

            // Positions of these three labels are relative to the card and set in AdjustLayout:
            // word near the top, then phonetic, then meaning.
            cardPanel.Controls.AddRange(new Control[] { lblPhonetic, lblMeaning, lblWord });

            pnlChoiceOptions = new Panel
            {
                BackColor = Color.FromArgb(245, 246, 250),
                BorderStyle = BorderStyle.FixedSingle,
                Visible = false
            };

            // The colour and letter arrays are indexed in parallel, so option i gets colors[i] and
            // letter i. UpdateUI later replaces each caption with the letter plus a meaning.
            Color[] colors = new[] { Color.FromArgb(52, 152, 219), Color.FromArgb(46, 204, 113), Color.FromArgb(241, 196, 15), Color.FromArgb(231, 76, 60) };
            var letters = new[] { "A", "B", "C", "D" };
            btnOptionsA = CreateOptionButton(colors[0], letters[0]);
            btnOptionsB = CreateOptionButton(colors[1], letters[1]);
            btnOptionsC = CreateOptionButton(colors[2], letters[2]);
            btnOptionsD = CreateOptionButton(colors[3], letters[3]);
            pnlChoiceOptions.Controls.AddRange(new Control[] { btnOptionsA, btnOptionsB, btnOptionsC, btnOptionsD });

            lblFeedback = new Label
            {
                Text = "",
                Font = new Font("Microsoft YaHei", 14F, FontStyle.Bold),
                ForeColor = Color.FromArgb(46, 204, 113),
                TextAlign = ContentAlignment.MiddleCenter
            };

            inputPanel = new Panel { BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };

            // The lambda calls PlayWordPronunciation, which does nothing when there is no current
            // word or no synthesizer.
            btnSpeak = new Button { Text = "🔊 发音", Font = new Font("Microsoft YaHei", 11F, FontStyle.Bold),
                ForeColor = Color.White, BackColor = Color.FromArgb(52, 152, 219), FlatStyle = FlatStyle.Flat, Size = new Size(120, 40) };
            btnSpeak.FlatAppearance.BorderSize = 0;
            btnSpeak.Click += (s, e) => PlayWordPronunciation();

            btnSkip = new Button { Text = "⏭ 跳过", Font = new Font("Microsoft YaHei", 11F),
                ForeColor = Color.White, BackColor = Color.FromArgb(149, 165, 166), FlatStyle = FlatStyle.Flat, Size = new Size(120, 40) };
            btnSkip.FlatAppearance.BorderSize = 0;
            btnSkip.Click += BtnSkip_Click;

            inputPanel.Controls.AddRange(new Control[] { btnSpeak, btnSkip });

            // Although docked at the bottom, this panel also gets an explicit location and size in
            // AdjustLayout.
            bottomPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 80,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            // Maximum 100 matches UpdateUI, which clamps session progress to 100 before assigning
            // it.
            progressBar = new ProgressBar { Location = new Point(20, 15), Size = new Size(600, 25), Maximum = 100,
                ForeColor = Color.FromArgb(46, 204, 113) };

            lblCorrect = new Label
            {
                Text = "正确: 0",
                Location = new Point(20, 50),
                Size = new Size(100, 25),
                Font = new Font("Microsoft YaHei", 11F, FontStyle.Bold),
                ForeColor = Color.FromArgb(46, 204, 113)
            };

            lblWrong = new Label
            {
                Text = "错误: 0",
                Location = new Point(150, 50),
                Size = new Size(100, 25),
                Font = new Font("Microsoft YaHei", 11F, FontStyle.Bold),
                ForeColor = Color.FromArgb(231, 76, 60)
            };

            // ResetUI restores this same initial text.
            lblWordNumber = new Label
            {
                Text = "第 0 / 100 词",
                Location = new Point(300, 50),
                Size = new Size(180, 25),
                Font = new Font("Microsoft YaHei", 11F),
                ForeColor = Color.FromArgb(52, 73, 94),
                TextAlign = ContentAlignment.MiddleCenter
            };

            lblMode = new Label
            {
                Text = "模式: 填空模式",
                Location = new Point(500, 50),
                Size = new Size(180, 25),
                Font = new Font("Microsoft YaHei", 11F),
                ForeColor = Color.FromArgb(52, 73, 94),
                TextAlign = ContentAlignment.MiddleCenter
            };

            // The hand cursor marks this label as clickable; UpdateLearnerLabel replaces its text
            // with the learner's name or a prompt to set one.
            lblLearner = new Label
            {
                Text = "👤 学习者",
                Location = new Point(700, 15),
                Size = new Size(180, 25),
                Font = new Font("Microsoft YaHei", 11F, FontStyle.Bold),
                ForeColor = Color.FromArgb(41, 128, 185),
                TextAlign = ContentAlignment.MiddleCenter,
                Cursor = Cursors.Hand
            };
            lblLearner.Click += LblLearner_Click;

            bottomPanel.Controls.AddRange(new Control[] { progressBar, lblCorrect, lblWrong, lblWordNumber, lblMode, lblLearner });

            // Only toolbarPanel and bottomPanel are docked; the other top-level controls rely on
            // AdjustLayout for placement.
            Controls.AddRange(new Control[] { toolbarPanel, cardPanel, lblStatus, pnlChoiceOptions, inputPanel, lblFeedback, bottomPanel });
        }


        /// <summary>
        /// Any exception while creating or configuring the synthesizer leaves speechSynthesizer
        /// null, which turns pronunciation into a no-op instead of stopping startup.
        /// </summary>
        private void InitializeSpeech()
        {
            try
            {
                speechSynthesizer = new SpeechSynthesizer();
                speechSynthesizer.SelectVoiceByHints(VoiceGender.Female, VoiceAge.Adult);
                // Rate 0 is the synthesizer's normal speed on its -10 to 10 scale, and Volume 100
                // is the top of its 0 to 100 range.
                speechSynthesizer.Rate = 0;
                speechSynthesizer.Volume = 100;
            }
            catch
            {
                // Callers test for null before speaking, so a partly configured synthesizer is
                // discarded here rather than kept.
                speechSynthesizer = null;
            }
        }

        /// <summary>
        /// Lays out the middle blocks with a running y and a 15-pixel gap. From y 60 the status
        /// label ends at 105, the card at 400, the choice panel at 515, the input panel at 610 and
        /// the feedback label at 660. The choice panel's space is reserved even when it is hidden.
        /// </summary>
        private void AdjustLayout()
        {
            // Setting Size and WindowState inside InitializeComponents raises OnResize before
            // these fields are assigned, so the method must return while they are still null.
            if (cardPanel == null || lblStatus == null) return;
            int y = 60;
            int x = 30;
            // Content width leaves a 30-pixel margin on each side; a client width of 900 gives
            // 840.
            int width = ClientSize.Width - x * 2;
            int gap = 15;

            if (lblStatus != null)
            {
                lblStatus.Location = new Point(x, y);
                lblStatus.Size = new Size(width, 30);
                y += 30 + gap;
            }

            if (cardPanel != null)
            {
                cardPanel.Location = new Point(x, y);
                cardPanel.Size = new Size(width, 280);
                y += 280 + gap;

                // Card labels span the card's full width and are stacked at y 20, 110 and 155
                // inside it.
                lblWord.Location = new Point(0, 20); lblWord.Size = new Size(cardPanel.Width, 80);
                lblPhonetic.Location = new Point(0, 110); lblPhonetic.Size = new Size(cardPanel.Width, 40);
                lblMeaning.Location = new Point(0, 155); lblMeaning.Size = new Size(cardPanel.Width, 80);
            }

            // The four option buttons have no size until this block runs, since CreateOptionButton
            // sets neither size nor location.
            if (pnlChoiceOptions != null)
            {
                pnlChoiceOptions.Location = new Point(x, y);
                pnlChoiceOptions.Size = new Size(width, 100);
                y += 100 + gap;

                // Two columns share the panel width after a 20-pixel left margin, a 20-pixel gap
                // and a 20-pixel right margin. A width of 840 gives buttons 390 wide, with the
                // second column at x 430.
                int btnW = (pnlChoiceOptions.Width - 40 - 20) / 2;
                int btnH = 30;
                Point[] locs = new[] {
                    new Point(20, 15), new Point(20 + btnW + 20, 15),
                    new Point(20, 55), new Point(20 + btnW + 20, 55) };
                // The order here must match locs, so A and B form the top row and C and D the
                // bottom row.
                Button[] btns = new[] { btnOptionsA, btnOptionsB, btnOptionsC, btnOptionsD };
                for (int i = 0; i < btns.Length; i++)
                {
                    btns[i].Size = new Size(btnW, btnH);
                    btns[i].Location = locs[i];
                }
            }

            if (inputPanel != null)
            {
                inputPanel.Location = new Point(x, y);
                inputPanel.Size = new Size(width, 80);
                y += 80 + gap;

                // Offsets are computed from a 240-pixel group; width 840 puts Speak at x 300 and
                // Skip 140 further right at x 440.
                btnSpeak.Location = new Point((width - 240) / 2, 20);
                btnSkip.Location = new Point((width - 240) / 2 + 140, 20);
            }

            if (lblFeedback != null) { lblFeedback.Location = new Point(x, y); lblFeedback.Size = new Size(width, 35); y += 35 + gap; }


            if (bottomPanel != null)
            {
                bottomPanel.Height = 80;
                // The bar spans the full client width along the bottom edge, while the progress
                // bar and labels inside it are positioned from the narrower content width.
                bottomPanel.Location = new Point(0, ClientSize.Height - bottomPanel.Height);
                bottomPanel.Size = new Size(ClientSize.Width, 80);

                int rightBlock = 210;
                // The progress bar leaves a 210-pixel block on the right for the learner label but
                // never gets narrower than 200. A width of 840 gives a bar 590 wide and puts the
                // learner label at x 640 with width 190.
                int pw = Math.Max(200, width - 40 - rightBlock);
                progressBar.Location = new Point(20, 15); progressBar.Size = new Size(pw, 25);
                lblLearner.Location = new Point(width - rightBlock + 10, 15); lblLearner.Size = new Size(rightBlock - 20, 25);
                lblCorrect.Location = new Point(20, 50);
                lblWrong.Location = new Point(150, 50);
                lblWordNumber.Location = new Point(300, 50); lblWordNumber.Size = new Size(180, 25);
                lblMode.Location = new Point(500, 50);
            }
        }

        /// <summary>
        /// Applies only the look shared by all four answer buttons; AdjustLayout sets their size
        /// and position.
        /// </summary>
        private Button CreateOptionButton(Color color, string text)
        {
            var button = new Button
            {
                Text = text,
                BackColor = color,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei", 13F, FontStyle.Bold)
            };
            button.FlatAppearance.BorderSize = 0;
            return button;
        }
    }
}
