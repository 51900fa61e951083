/*
 * Checks a server for a newer version and, if the user agrees, downloads a ZIP, verifies it,
 * extracts it, and hands file replacement to a generated batch script before exiting.
 * CheckForUpdateAsync drives the flow: it fetches the version text, compares it with
 * AppVersion.Current, then opens a modal progress form whose Shown handler downloads, verifies and
 * extracts in that order. DownloadFileWithProgress streams the package to disk while updating the
 * form's controls, and ComputeSha256 supplies the hash compared with the server's hash file.
 * CreateUpdateScript builds the script that copies the extracted files over the executable's
 * folder and relaunches it. One HttpClient, created in CheckForUpdateAsync, serves every request,
 * including those inside the Shown handler.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace EnglishTrainer;

/// <summary>
/// 自动更新检查器（通过 HTTPS）
/// </summary>
public static class UpdateChecker
{
    /// <summary>
    /// When the environment variable is set it replaces the default base URL, and all three file
    /// names below are requested relative to it.
    /// </summary>
    internal static readonly string HttpsBaseUrl = Environment.GetEnvironmentVariable("ENGLISHTRAINER_SERVER") ?? "https://updates.example/tool/EnglishTrainer";

    /// <summary>
    /// These are the plain-text version number, the update package, and the expected SHA-256 of the
    /// package in hex.
    /// </summary>
    private const string VersionFile = "version_en.txt";
    private const string ZipFileName = "englishtrainer.zip";
    private const string HashFileName = "englishtrainer_hash.txt";

    public static Version CurrentVersion => AppVersion.Current;

    /// <summary>
    /// Returns quietly when the version request fails, when the text does not parse, when the
    /// version is not newer, or when the user declines; otherwise it blocks in ShowDialog until the
    /// Shown handler closes the form or ends the process.
    /// </summary>
    public static async Task CheckForUpdateAsync()
    {
        try
        {
            using var client = new System.Net.Http.HttpClient();
            client.Timeout = TimeSpan.FromSeconds(15);

            // No-cache headers, together with the timestamp query parameter on each URL, keep
            // caches from serving an old version file, package or hash.
            client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
            {
                NoCache = true,
                NoStore = true
            };

            // 1. 获取远程版本号
            var versionUrl = $"{HttpsBaseUrl}/{VersionFile}?t={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            string remoteVersionStr;
            try
            {
                // Trimming drops surrounding whitespace and newlines so TryParse sees only the
                // number, e.g. "1.2.0\n" becomes "1.2.0".
                remoteVersionStr = (await client.GetStringAsync(versionUrl)).Trim();
            }
            catch
            {
                return;
            }

            if (!Version.TryParse(remoteVersionStr, out var remoteVersion) || remoteVersion == null)
                return;

            // Version compares component by component, so 1.10 counts as newer than 1.9; an equal
            // or older remote version ends the check.
            if (remoteVersion <= CurrentVersion)
                return;

            var result = MessageBox.Show(
                $"发现新版本 v{remoteVersion}（当前 v{CurrentVersion}）\n\n" +
                $"是否立即下载更新？",
                "发现新版本",
                MessageBoxButtons.YesNo, MessageBoxIcon.Information);

            if (result != DialogResult.Yes)
                return;

            // 2. 创建临时路径
            var tempZipPath = Path.Combine(Path.GetTempPath(), $"EnglishTrainer_{Guid.NewGuid()}.zip");
            var extractDir = Path.Combine(Path.GetTempPath(), $"EnglishTrainer_更新_{Guid.NewGuid()}");

            // 3. 进度窗口
            using var progressForm = new Form
            {
                Text = "正在下载更新...",
                Size = new Size(450, 160),
                StartPosition = FormStartPosition.CenterScreen,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                ControlBox = false
            };

            var lblStatus = new Label
            {
                Text = "正在连接服务器...",
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Location = new Point(20, 20),
                Size = new Size(410, 24),
                Font = new Font("微软雅黑", 10)
            };

            var progressBar = new ProgressBar
            {
                Location = new Point(20, 55),
                Size = new Size(410, 22),
                Minimum = 0,
                Maximum = 100,
                Value = 0,
                Style = ProgressBarStyle.Continuous
            };

            var lblPercent = new Label
            {
                Text = "",
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(20, 85),
                Size = new Size(410, 20),
                Font = new Font("微软雅黑", 9),
                ForeColor = Color.Gray
            };

            // With ControlBox disabled the dialog has no close button, so it ends only through
            // progressForm.Close in the handler below or through Environment.Exit.
            progressForm.Controls.Add(lblStatus);
            progressForm.Controls.Add(progressBar);
            progressForm.Controls.Add(lblPercent);

            // The work runs in Shown so the form is already visible and ShowDialog's message loop
            // pumps between awaits, letting progress repaint; this async handler's own catch is
            // the only place its exceptions are handled.
            progressForm.Shown += async (s, e) =>
            {
                try
                {
                    // 下载 ZIP
                    lblStatus.Text = "正在下载更新包...";
                    var downloadUrl = $"{HttpsBaseUrl}/{ZipFileName}?t={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
                    await DownloadFileWithProgress(client, downloadUrl, tempZipPath, progressBar, lblStatus, lblPercent);
                    // DownloadFileWithProgress caps the bar at 99 while streaming, so setting 100
                    // here marks completion.
                    progressBar.Value = 100;
                    lblPercent.Text = "下载完成";

                    // ---- 校验 ----
                    lblStatus.Text = "正在验证文件完整性...";
                    var hashUrl = $"{HttpsBaseUrl}/{HashFileName}?t={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
                    // Both hashes are uppercased so letter case in the hex does not matter; a
                    // missing or failing hash request leaves this null, which selects the fallback
                    // checks below.
                    string? remoteHash = null;
                    try
                    {
                        remoteHash = (await client.GetStringAsync(hashUrl)).Trim().ToUpperInvariant();
                    }
                    catch
                    {
                        // 服务器没有哈希文件，跳过 SHA256 校验
                    }

                    if (!string.IsNullOrEmpty(remoteHash))
                    {
                        var localHash = ComputeSha256(tempZipPath).ToUpperInvariant();
                        if (localHash != remoteHash)
                        {
                            // 定位首个不同字符的位置
                            int diffPos = -1;
                            // The scan covers only the shorter length, so if one hash is a prefix
                            // of the other, such as a 63-character value against the 64-character
                            // local one, diffPos stays -1.
                            for (int i = 0; i < Math.Min(remoteHash.Length, localHash.Length); i++)
                            {
                                if (remoteHash[i] != localHash[i]) { diffPos = i; break; }
                            }
                            var remoteSample = remoteHash.Substring(0, Math.Min(32, remoteHash.Length));
                            var localSample = localHash.Substring(0, Math.Min(32, localHash.Length));
                            // Throwing sends control to the handler's catch, which shows
                            // ex.Message and deletes the temporary ZIP and any extraction folder.
                            throw new Exception($"文件校验失败！SHA256 不匹配。\n" +
                                $"期望（完整）: {remoteHash}\n" +
                                $"实际（完整）: {localHash}\n" +
                                $"期望前32:   {remoteSample}\n" +
                                $"实际前32:   {localSample}\n" +
                                $"差异位置:   {diffPos}");
                        }

                        lblStatus.Text = "SHA256 校验通过 ✓";
                    }
                    else
                    {
                        // 没有哈希文件时的降级校验：验证 ZIP 文件可读、大小正常
                        if (!File.Exists(tempZipPath) || new FileInfo(tempZipPath).Length < 1024)
                            throw new Exception("下载文件异常（文件过小或无文件）");

                        // 尝试打开 ZIP 结构，确认是合法 ZIP 格式
                        try
                        {
                            // OpenRead throws on a malformed archive; disposing at once releases
                            // the file before ExtractToDirectory opens it again.
                            ZipFile.OpenRead(tempZipPath).Dispose();
                        }
                        catch
                        {
                            throw new Exception("下载文件非有效 ZIP 压缩包，请稍后重试");
                        }
                    }
                    // ---- 校验完成 ----

                    // 解压
                    lblStatus.Text = "正在解压更新包...";
                    await Task.Delay(300);
                    Directory.CreateDirectory(extractDir);
                    // ExtractToDirectory throws if a target file already exists, which the new
                    // GUID folder prevents; EnglishTrainer.exe must sit at the archive root to
                    // pass the check below.
                    ZipFile.ExtractToDirectory(tempZipPath, extractDir);

                    // 验证解压出来的 EXE 是有效的 PE 文件
                    var extractedExePath = Path.Combine(extractDir, "EnglishTrainer.exe");
                    if (!File.Exists(extractedExePath))
                        throw new Exception("压缩包内未找到 EnglishTrainer.exe，请联系管理员");

                    // PE 头校验：确认是有效的 Windows 可执行文件
                    using (var fs = new FileStream(extractedExePath, FileMode.Open, FileAccess.Read))
                    {
                        byte[] peMagic = new byte[2];
                        // 0x4D 0x5A are the ASCII letters MZ that begin Windows executables; a
                        // file shorter than two bytes also fails here.
                        if (fs.Read(peMagic, 0, 2) != 2 || peMagic[0] != 0x4D || peMagic[1] != 0x5A)
                            throw new Exception("解压文件非有效程序（PE 头校验失败）");
                    }

                    lblStatus.Text = "解压完成，正在准备更新...";
                    await Task.Delay(300);

                    // 创建批处理更新脚本
                    var batchScript = CreateUpdateScript(extractDir, tempZipPath);
                    // The script path is fixed rather than GUID-based, so each run overwrites the
                    // previous script, and the script deletes itself when it finishes.
                    var batPath = Path.Combine(Path.GetTempPath(), "EnglishTrainer_更新.bat");
                    // The script begins with chcp 65001, switching the console to UTF-8 to match
                    // this encoding for its Chinese text and paths.
                    File.WriteAllText(batPath, batchScript, Encoding.UTF8);

                    // 启动批处理脚本
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = batPath,
                        WindowStyle = ProcessWindowStyle.Normal,
                        UseShellExecute = true
                    });

                    // 给批处理一点启动时间后再退出
                    await Task.Delay(1500);

                    // 关闭进度窗口
                    progressForm.Close();

                    // 终止程序
                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    // Any failure in download, verification, extraction or script launch lands
                    // here; cleanup is best-effort and closing the form returns control from
                    // ShowDialog without updating.
                    MessageBox.Show($"更新失败：{ex.Message}", "更新失败",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // 下载/校验/解压失败时清理临时文件
                    try { if (File.Exists(tempZipPath)) File.Delete(tempZipPath); } catch { }
                    try { if (Directory.Exists(extractDir)) Directory.Delete(extractDir, true); } catch { }
                    progressForm.Close();
                }
            };

            // On success the handler calls Environment.Exit, so this call returns only after a
            // failure has closed the form.
            progressForm.ShowDialog();
        }
        catch
        {
            // 静默失败
        }
    }

    /// <summary>
    /// 带进度显示的文件下载
    /// </summary>
    private static async Task DownloadFileWithProgress(System.Net.Http.HttpClient client, string url, string localPath,
        ProgressBar progressBar, Label lblStatus, Label lblPercent)
    {
        // ResponseHeadersRead returns once headers arrive, letting the body stream to disk in 64
        // KB chunks instead of being buffered whole in memory.
        using var response = await client.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
        // A non-success status throws here, and the Shown handler reports it as an update failure.
        response.EnsureSuccessStatusCode();

        // A missing Content-Length becomes -1, which selects the size-only status text below with
        // no percentage.
        var totalBytes = response.Content.Headers.ContentLength ?? -1L;
        using var stream = await response.Content.ReadAsStreamAsync();
        // FileMode.Create truncates any file already at the path, and FileShare.None keeps other
        // openers out during the write.
        using var fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None);

        var buffer = new byte[65536]; // 64KB 缓冲区
        long totalRead = 0L;
        var sw = Stopwatch.StartNew();

        int bytesRead;
        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
        {
            await fileStream.WriteAsync(buffer, 0, bytesRead);
            totalRead += bytesRead;

            // 每 120ms 更新一次 UI，避免频繁刷新
            if (sw.ElapsedMilliseconds >= 120)
            {
                // Restarting the stopwatch limits UI refreshes to one per 120 ms; chunks read in
                // between only add to totalRead.
                sw.Restart();

                // 格式化进度文本
                var mb = totalRead / 1048576.0;
                if (totalBytes > 0)
                {
                    // Integer math on longs, e.g. 5,242,880 of 20,971,520 bytes gives 524,288,000
                    // / 20,971,520 = 25; the bar is capped at 99 so only the caller sets 100.
                    var pct = (int)(totalRead * 100 / totalBytes);
                    var totalMb = totalBytes / 1048576.0;
                    progressBar.Value = Math.Min(pct, 99);
                    lblStatus.Text = $"正在下载更新包... {mb:F1} MB / {totalMb:F1} MB";
                    lblPercent.Text = $"{pct}%";
                }
                else
                {
                    lblStatus.Text = $"正在下载更新包... {mb:F1} MB";
                    lblPercent.Text = "";
                }

                // 允许窗口消息处理
                Application.DoEvents();
            }
        }
    }

    /// <summary>
    /// 计算 SHA256 哈希
    /// </summary>
    private static string ComputeSha256(string filePath)
    {
        using var sha256 = SHA256.Create();
        using var stream = File.OpenRead(filePath);
        var hash = sha256.ComputeHash(stream);
        // BitConverter gives dash-separated uppercase pairs such as "0A-1B"; removing the dashes
        // leaves 64 hex characters for the 32-byte digest.
        return BitConverter.ToString(hash).Replace("-", "");
    }

    /// <summary>
    /// 创建批处理更新脚本
    /// 脚本逻辑：结束原进程 → 复制覆盖 → 启动新版本 → 删除脚本
    /// </summary>
    private static string CreateUpdateScript(string extractDir, string tempZipPath)
    {
        // The target folder is the running executable's directory, and every path is written
        // inside double quotes so spaces survive in cmd.
        var currentDir = Path.GetDirectoryName(Application.ExecutablePath) ?? ".";
        var exeName = "EnglishTrainer.exe";
        var exePath = Path.Combine(currentDir, exeName);
        var logFile = Path.Combine(Path.GetTempPath(), "EnglishTrainer_更新.log");

        var sb = new StringBuilder();
        sb.AppendLine("@echo off");
        sb.AppendLine("chcp 65001 >nul");
        // A single > starts the log afresh on each update, and every later line appends with >>.
        sb.AppendLine($"echo %DATE% %TIME% [开始更新] > \"{logFile}\"");
        sb.AppendLine("title EnglishTrainer - 更新中...");
        sb.AppendLine($"echo 目标目录: \"{currentDir}\" >> \"{logFile}\"");
        sb.AppendLine($"echo 临时目录: \"{extractDir}\" >> \"{logFile}\"");
        sb.AppendLine("echo 正在更新专转本英语词汇填空特训，请稍候...");
        sb.AppendLine($"echo 等待原程序退出... >> \"{logFile}\"");

        // 结束原程序并等待其完全退出
        sb.AppendLine("taskkill /IM EnglishTrainer.exe /F >nul 2>&1");
        // /F force-ends every process with that image name, and the three-second wait lets file
        // handles close before copy overwrites the executable.
        sb.AppendLine("timeout /t 3 /nobreak >nul");

        // 复制覆盖文件
        sb.AppendLine($"echo 正在复制文件... >> \"{logFile}\"");
        // copy /Y overwrites without prompting and copies the extraction folder's top-level files,
        // not subfolders; its output and errors go to the log.
        sb.AppendLine($"copy /Y \"{extractDir}\\*\" \"{currentDir}\\\" >> \"{logFile}\" 2>&1");
        // If the executable is missing after copying, the log opens in Notepad and the script
        // exits before cleanup and relaunch.
        sb.AppendLine($"if not exist \"{exePath}\" (");
        sb.AppendLine($"    echo 错误: 替换后文件不存在！>> \"{logFile}\"");
        sb.AppendLine($"    notepad \"{logFile}\"");
        sb.AppendLine($"    exit /b 1");
        sb.AppendLine(")");

        // 清理临时文件
        sb.AppendLine($"if exist \"{tempZipPath}\" del /Q \"{tempZipPath}\" 2>nul");
        // Cleanup runs only after the copy check passes, so after a failed copy the extracted
        // files remain in place.
        sb.AppendLine($"if exist \"{extractDir}\" rmdir /S /Q \"{extractDir}\" 2>nul");

        // 启动新版本
        sb.AppendLine($"echo 启动新版本... >> \"{logFile}\"");
        // The empty quoted title is needed because start would otherwise take the quoted
        // executable path as the window title; start also does not wait for the program.
        sb.AppendLine($"start \"\" \"{exePath}\"");
        sb.AppendLine("timeout /t 3 /nobreak >nul");

        // 删除脚本自身
        sb.AppendLine($"echo 更新完成 >> \"{logFile}\"");
        // (goto) makes cmd leave the running batch before del removes the script file, so deleting
        // itself does not raise a missing-batch-file error.
        sb.AppendLine("(goto) 2>nul & del \"%~f0\"");

        return sb.ToString();
    }
}
