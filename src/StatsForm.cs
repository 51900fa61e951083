/*
 * Builds a read-only statistics window with a yellow header holding a title and a one-line
 * summary, a grid with one row per category, and a footer whose back button closes the form. The
 * constructor creates every control first and then fills them from MistakeManager.GetStats().
 * LoadStats writes the overall totals into the summary label, then adds one row per tier and one
 * per known mode through AddRow. AddRow also works out each row's accuracy from its correct and
 * wrong counts.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EnglishTrainer
{
    public class StatsForm : Form
    {
        /// <summary>
        /// These start as null! and are assigned in InitializeComponents, which the constructor
        /// runs before anything reads them.
        /// </summary>
        private DataGridView dgvStats = null!;
        private Label lblSummary = null!;
        private Button btnBack = null!;

        public StatsForm()
        {
            // The order matters: LoadStats writes into lblSummary and dgvStats, which would still
            // be null if it ran first.
            InitializeComponents();
            LoadStats();
        }

        private void InitializeComponents()
        {
            this.Text = "学习统计";
            this.Size = new Size(750, 500);
            this.MinimumSize = new Size(600, 400);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(248, 249, 250);
            this.Font = new Font("Microsoft YaHei", 10);

            // 顶部标题栏
            Panel headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 55,
                BackColor = Color.FromArgb(241, 196, 15)
            };

            Label lblTitle = new Label
            {
                Text = "📊 学习统计",
                Font = new Font("Microsoft YaHei", 13, FontStyle.Bold),
                ForeColor = Color.White,
                Location = new Point(15, 8),
                Size = new Size(150, 25)
            };

            // It sits at y 36 inside the 55-pixel header, under the title, and starts empty until
            // LoadStats sets its text.
            lblSummary = new Label
            {
                Text = "",
                Font = new Font("Microsoft YaHei", 10),
                ForeColor = Color.White,
                Location = new Point(15, 36),
                Size = new Size(700, 18)
            };

            headerPanel.Controls.AddRange(new Control[] { lblTitle, lblSummary });

            // 表格区域
            dgvStats = new DataGridView
            {
                Location = new Point(20, 65),
                Size = new Size(this.Width - 40, 340),
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowHeadersVisible = false,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            // AddRow passes cell values by position, so the order of these columns must match the
            // order of its arguments. In Fill mode the widths split by FillWeight: the weights
            // total 540, so Category gets 100/540 of the grid width.
            dgvStats.Columns.Add(new DataGridViewTextBoxColumn { Name = "Category", HeaderText = "类别", FillWeight = 100 });
            dgvStats.Columns.Add(new DataGridViewTextBoxColumn { Name = "CumulativeDays", HeaderText = "累计有效天数", FillWeight = 90 });
            dgvStats.Columns.Add(new DataGridViewTextBoxColumn { Name = "ConsecutiveDays", HeaderText = "连续有效天数", FillWeight = 90 });
            dgvStats.Columns.Add(new DataGridViewTextBoxColumn { Name = "Correct", HeaderText = "正确", FillWeight = 60 });
            dgvStats.Columns.Add(new DataGridViewTextBoxColumn { Name = "Wrong", HeaderText = "错误", FillWeight = 60 });
            dgvStats.Columns.Add(new DataGridViewTextBoxColumn { Name = "Learned", HeaderText = "已学单词", FillWeight = 70 });
            dgvStats.Columns.Add(new DataGridViewTextBoxColumn { Name = "Accuracy", HeaderText = "正确率", FillWeight = 70 });

            dgvStats.RowTemplate.Height = 30;
            dgvStats.DefaultCellStyle.Font = new Font("Microsoft YaHei", 9);
            dgvStats.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(245, 246, 250);
            dgvStats.DefaultCellStyle.SelectionBackColor = Color.FromArgb(52, 152, 219);
            dgvStats.DefaultCellStyle.SelectionForeColor = Color.White;

            // 底部面板
            Panel footerPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 50,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            // The x position is computed once from the 750-pixel width set above, giving 660. The
            // button is not anchored, so it keeps that position when the window is resized.
            btnBack = new Button
            {
                Text = "← 返回",
                Location = new Point(this.Width - 90, 10),
                Size = new Size(65, 30),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(44, 62, 80),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9)
            };
            btnBack.FlatAppearance.BorderSize = 0;
            btnBack.Click += (s, e) => this.Close();

            footerPanel.Controls.Add(btnBack);

            this.Controls.AddRange(new Control[] { headerPanel, dgvStats, footerPanel });
        }

        private void LoadStats()
        {
            var stats = MistakeManager.GetStats();
            // A null LastStudyDate shows "无". The learned count is the size of
            // EffectiveLearnedWords.
            lblSummary.Text = $"学习天数: {stats.TotalStudyDays}    最后学习: {stats.LastStudyDate?.ToString("yyyy-MM-dd") ?? "无"}    已学单词: {stats.EffectiveLearnedWords.Count}";

            // Clearing first means a second call to LoadStats replaces the rows instead of adding
            // a duplicate set.
            dgvStats.Rows.Clear();
            // Tiers are sorted by their key read as a number, so "5" comes before "10" even though
            // string order would put "10" first. Keys that don't parse sort as 0, and OrderBy
            // keeps their original relative order.
            foreach (var t in stats.Tiers.OrderBy(t => int.TryParse(t.Key, out var n) ? n : 0))
                AddRow($"{t.Key} 词", t.Value);

            // Only these three mode keys are shown, always in this order. A mode missing from
            // stats.Modes gets no row, and any other key in Modes is never displayed.
            var modeNames = new[] { ("FillBlank", "填空模式"), ("Spell", "拼写模式"), ("Choice", "选择模式") };
            foreach (var (key, name) in modeNames)
                if (stats.Modes.TryGetValue(key, out var m))
                    AddRow(name, m);
        }

        private void AddRow(string category, IEffectiveStat s)
        {
            // For example, 7 correct and 3 wrong gives 70.0%. With no answers the cell shows "-",
            // because 0/0 in double arithmetic would give NaN.
            int answered = s.TotalCorrect + s.TotalWrong;
            dgvStats.Rows.Add(
                category,
                s.CumulativeEffectiveDays,
                s.ConsecutiveEffectiveDays,
                s.TotalCorrect,
                s.TotalWrong,
                s.TotalLearned,
                answered > 0 ? $"{(double)s.TotalCorrect / answered * 100:F1}%" : "-"
            );
        }
    }
}
