/*
 * Shows the mistake book in a WinForms window. The constructor builds a header, a read-only grid
 * and a footer of action buttons, then fills the grid from MistakeManager. Each button that
 * changes data (delete, clear) goes through MistakeManager first and then calls LoadMistakes, so
 * the grid and count label are rebuilt from the stored list rather than edited row by row. The
 * review button hands the unmastered words back to the opener through Tag and an OK dialog result,
 * while Back leaves both unset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EnglishTrainer
{
    public class MistakeForm : Form
    {
        /// <summary>
        /// Its column Names are read back by BtnDelete_Click, and its column order must match the
        /// order of values passed to Rows.Add in LoadMistakes.
        /// </summary>
        private DataGridView dgvMistakes;
        private Button btnDelete;
        private Button btnClear;
        private Button btnExport;
        private Button btnReview;
        /// <summary>
        /// Shows the total and unmastered counts and is rewritten on every LoadMistakes call.
        /// </summary>
        private Label lblCount;
        private Button btnRefresh;
        private Button btnBack;

        public MistakeForm()
        {
            InitializeComponents();
            // LoadMistakes writes into dgvMistakes and lblCount, so it can only run after
            // InitializeComponents has created them.
            LoadMistakes();
        }

        private void InitializeComponents()
        {
            this.Text = "错题本";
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
                BackColor = Color.FromArgb(155, 89, 182)
            };

            Label lblTitle = new Label
            {
                Text = "📝 错题本",
                Font = new Font("Microsoft YaHei", 13, FontStyle.Bold),
                ForeColor = Color.White,
                Location = new Point(15, 8),
                Size = new Size(150, 25)
            };

            lblCount = new Label
            {
                Text = "",
                Font = new Font("Microsoft YaHei", 10),
                ForeColor = Color.White,
                Location = new Point(15, 38),
                Size = new Size(400, 18)
            };

            // The x position is computed from the 750-pixel width set above, which gives x = 650.
            btnRefresh = new Button
            {
                Text = "🔄 刷新",
                Location = new Point(this.Width - 100, 12),
                Size = new Size(80, 28),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(44, 62, 80),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9)
            };
            btnRefresh.FlatAppearance.BorderSize = 0;
            // Refresh reads again from MistakeManager, which holds its list in memory after the
            // first load, so it shows changes made elsewhere through that class.
            btnRefresh.Click += (s, e) => LoadMistakes();

            headerPanel.Controls.AddRange(new Control[] { lblTitle, lblCount, btnRefresh });

            // 表格区域
            dgvMistakes = new DataGridView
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
            // Name is the key BtnDelete_Click uses to read the word cell. FillWeight shares the
            // width proportionally in Fill mode, so Meaning (200) gets twice the width of Word
            // (100).
            dgvMistakes.Columns.Add(new DataGridViewTextBoxColumn { Name = "Word", HeaderText = "单词", FillWeight = 100 });
            dgvMistakes.Columns.Add(new DataGridViewTextBoxColumn { Name = "Phonetic", HeaderText = "音标", FillWeight = 80 });
            dgvMistakes.Columns.Add(new DataGridViewTextBoxColumn { Name = "Meaning", HeaderText = "中文释义", FillWeight = 200 });
            dgvMistakes.Columns.Add(new DataGridViewTextBoxColumn { Name = "WrongCount", HeaderText = "错误次数", FillWeight = 60 });
            dgvMistakes.Columns.Add(new DataGridViewTextBoxColumn { Name = "LastWrongAt", HeaderText = "最后错误时间", FillWeight = 100 });
            dgvMistakes.Columns.Add(new DataGridViewTextBoxColumn { Name = "Consecutive", HeaderText = "连续答对", FillWeight = 60 });
            dgvMistakes.Columns.Add(new DataGridViewTextBoxColumn { Name = "Mastered", HeaderText = "状态", FillWeight = 50 });

            dgvMistakes.RowTemplate.Height = 30;
            dgvMistakes.DefaultCellStyle.Font = new Font("Microsoft YaHei", 9);
            dgvMistakes.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(245, 246, 250);
            dgvMistakes.DefaultCellStyle.SelectionBackColor = Color.FromArgb(52, 152, 219);
            dgvMistakes.DefaultCellStyle.SelectionForeColor = Color.White;

            // 底部操作面板
            Panel footerPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 50,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };

            btnDelete = new Button
            {
                Text = "🗑 删除选中",
                Location = new Point(20, 10),
                Size = new Size(100, 30),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(231, 76, 60),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9)
            };
            btnDelete.FlatAppearance.BorderSize = 0;
            btnDelete.Click += BtnDelete_Click;

            btnClear = new Button
            {
                Text = "✕ 清空全部",
                Location = new Point(140, 10),
                Size = new Size(100, 30),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(237, 237, 237),
                ForeColor = Color.FromArgb(127, 140, 141),
                Font = new Font("Microsoft YaHei", 9)
            };
            btnClear.FlatAppearance.BorderSize = 0;
            btnClear.Click += BtnClear_Click;

            btnReview = new Button
            {
                Text = "📖 复习错题",
                Location = new Point(260, 10),
                Size = new Size(110, 30),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(52, 152, 219),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9)
            };
            btnReview.FlatAppearance.BorderSize = 0;
            btnReview.Click += BtnReview_Click;

            btnExport = new Button
            {
                Text = "📤 导出CSV",
                Location = new Point(390, 10),
                Size = new Size(100, 30),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(46, 204, 113),
                ForeColor = Color.White,
                Font = new Font("Microsoft YaHei", 9)
            };
            btnExport.FlatAppearance.BorderSize = 0;
            btnExport.Click += BtnExport_Click;

            // Placed at 750 - 90 = 660, taken from the form width when the form is constructed.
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
            // Closing without setting DialogResult means a modal opener sees Cancel and Tag stays
            // unset, so no review starts.
            btnBack.Click += (s, e) => this.Close();

            footerPanel.Controls.AddRange(new Control[] { btnDelete, btnClear, btnReview, btnExport, btnBack });

            // The header is docked Top and the footer Bottom. The grid is positioned absolutely at
            // y = 65, just under the 55-pixel header.
            this.Controls.AddRange(new Control[] { headerPanel, dgvMistakes, footerPanel });
        }

        /// <summary>
        /// Clears and refills the grid from GetAllMistakes, which is sorted newest mistake first.
        /// Each row shows the word in upper case. The status column shows the mastered mark;
        /// otherwise it shows 答对N次 when the streak is above zero, and 未掌握 if not. For example,
        /// ConsecutiveCorrect = 2 with Mastered = false gives 答对2次.
        /// </summary>
        private void LoadMistakes()
        {
            var mistakes = MistakeManager.GetAllMistakes();
            dgvMistakes.Rows.Clear();

            foreach (var m in mistakes)
            {
                string statusText = m.Mastered ? "✓ 已掌握" : (m.ConsecutiveCorrect > 0 ? $"答对{m.ConsecutiveCorrect}次" : "未掌握");
                dgvMistakes.Rows.Add(
                    m.WordText.ToUpper(),
                    m.Phonetic,
                    m.Meaning,
                    m.WrongCount,
                    m.LastWrongAt.ToString("yyyy-MM-dd HH:mm"),
                    m.ConsecutiveCorrect,
                    statusText
                );
            }

            // The unmastered count comes from a second MistakeManager call rather than from the
            // grid rows, so it counts the stored list filtered on Mastered.
            lblCount.Text = $"共 {mistakes.Count} 个错题（未掌握: {MistakeManager.GetUnmasteredMistakes().Count}）";
        }

        /// <summary>
        /// Deletes the word of every selected row. Full-row selection makes SelectedRows match the
        /// rows the user clicked. With nothing selected it only shows a hint and changes nothing.
        /// </summary>
        private void BtnDelete_Click(object? sender, EventArgs e)
        {
            if (dgvMistakes.SelectedRows.Count == 0)
            {
                MessageBox.Show("请先选择要删除的错题", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            foreach (DataGridViewRow row in dgvMistakes.SelectedRows)
            {
                // The cell holds the upper-cased word, which still matches because DeleteMistake
                // compares case-insensitively. Null cells are skipped.
                var word = row.Cells["Word"].Value?.ToString();
                if (word != null)
                    MistakeManager.DeleteMistake(word);
            }

            // The grid is rebuilt only after the loop, so SelectedRows does not change while it is
            // being enumerated.
            LoadMistakes();
        }

        /// <summary>
        /// Clears only after a Yes answer. ClearAll writes the empty list to disk straight away,
        /// which is why the warning says it cannot be undone.
        /// </summary>
        private void BtnClear_Click(object? sender, EventArgs e)
        {
            var result = MessageBox.Show("确定要清空所有错题吗？此操作不可撤销。", "确认",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                MistakeManager.ClearAll();
                LoadMistakes();
            }
        }

        /// <summary>
        /// Offers a review of unmastered words only. If there are none, it shows a notice and
        /// returns without closing.
        /// </summary>
        private void BtnReview_Click(object? sender, EventArgs e)
        {
            var unmastered = MistakeManager.GetUnmasteredMistakes();
            if (unmastered.Count == 0)
            {
                MessageBox.Show("当前没有未掌握的错题需要复习", "复习", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var result = MessageBox.Show($"共有 {unmastered.Count} 个未掌握的单词，是否开始专项复习？",
                "复习", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                // 将错题转为Word列表传给MainForm
                this.Tag = unmastered.Select(m => m.ToWord()).ToList();
                // Setting DialogResult to OK is what lets a modal opener tell this path apart from
                // Back. Tag is assigned first so the word list is ready when the opener checks the
                // result.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Checks for an empty book before opening the save dialog. The suggested file name carries
        /// today's date in yyyyMMdd form. ExportMistakesToCSV does not catch its own write errors,
        /// so a failure such as a locked file lands in the catch here and is shown to the user.
        /// </summary>
        private void BtnExport_Click(object? sender, EventArgs e)
        {
            if (MistakeManager.GetAllMistakes().Count == 0)
            {
                MessageBox.Show("当前没有错题可导出", "导出", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (var sfd = new SaveFileDialog())
            {
                sfd.Title = "导出错题本";
                sfd.Filter = "CSV文件|*.csv|所有文件|*.*";
                sfd.DefaultExt = "csv";
                sfd.FileName = $"错题本_{DateTime.Now:yyyyMMdd}.csv";

                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        MistakeManager.ExportMistakesToCSV(sfd.FileName);
                        MessageBox.Show($"错题本已成功导出到:\n{sfd.FileName}", "导出完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"导出失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }
    }
}
