// Stand-in for System.Speech.Synthesis (Windows only; Mono has no System.Speech).
// Only what MainForm calls; the speaking is done by Debian's espeak-ng program.
using System.Diagnostics;

namespace System.Speech.Synthesis
{
    public enum VoiceGender { NotSet, Male, Female, Neutral }

    public enum VoiceAge { NotSet, Child = 10, Teen = 15, Adult = 30, Senior = 65 }

    public sealed class SpeechSynthesizer : IDisposable
    {
        private Process? _process;
        private string _voice = "en";

        /// <summary>语速，-10 到 10</summary>
        public int Rate { get; set; }

        /// <summary>音量，0 到 100</summary>
        public int Volume { get; set; } = 100;

        public void SelectVoiceByHints(VoiceGender gender, VoiceAge age)
        {
            // Only gender picks the voice here and age is ignored, unlike System.Speech, which
            // picks among installed voices using both hints.
            _voice = gender == VoiceGender.Female ? "en+f3" : "en";
        }

        public void SpeakAsync(string textToSpeak)
        {
            _process = Process.Start(new ProcessStartInfo
            {
                FileName = "espeak-ng",
                Arguments = $"-v {_voice} -s {175 + Rate * 10} -a {Volume * 2} \"{textToSpeak.Replace("\"", "")}\"",
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }

        public void SpeakAsyncCancelAll()
        {
            try
            {
                if (_process != null && !_process.HasExited) _process.Kill();
            }
            catch (InvalidOperationException) { }
            _process = null;
        }

        public void Dispose() => SpeakAsyncCancelAll();
    }
}
