namespace EnglishTrainer
{
    using System.Speech.Synthesis;
    using System.Windows.Forms;

    public partial class MainForm : Form
    {
        #region UI Components

        private ComboBox cmbCount = null!;
        private Button btnStart = null!, btnStop = null!, btnMistakeBook = null!, btnReview = null!, btnStats = null!, btnExport = null!, btnImport = null!;
        private Label lblWord = null!, lblStatus = null!, lblWordNumber = null!, lblPhonetic = null!, lblMeaning = null!, lblFeedback = null!;
        private Button btnSpeak = null!, btnSkip = null!;
        private ProgressBar progressBar = null!;
        private Label lblCorrect = null!, lblWrong = null!;
        private Label lblMode = null!;
        private ComboBox cmbMode = null!;
        private Label lblLearner = null!;
        private SpeechSynthesizer? speechSynthesizer;
        private bool isChoiceMode = false;
        private Panel pnlChoiceOptions = null!;
        private Button btnOptionsA = null!, btnOptionsB = null!, btnOptionsC = null!, btnOptionsD = null!;
        private Panel cardPanel = null!, inputPanel = null!, toolbarPanel = null!, bottomPanel = null!;

        #endregion
    }
}
