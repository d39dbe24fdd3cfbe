/*
 * Runs text recognition on one image in a fixed dialog and closes the dialog when the work is
 * done. When the form is shown, ProcessOCR runs on a pool thread. It initializes the helper, takes
 * the language list, registers the progress callback, reads srcPath into dstPath and uninitializes
 * the helper. Progress updates and the final result are passed back to the UI thread through
 * BeginInvoke. The cancel button asks the helper to stop the run, and srcPath and dstPath must be
 * set before the form is shown.
 */
using SoltaRix.Helpers.CmOCR;
using SoltaRix.Models.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace recog
{
    /// <summary>
    /// 画像を識別して、進捗を表示する画面。
    /// </summary>
    public partial class Form1 : Form
    {
        #region public field
        /// <summary>
        /// 取り込む画像のパス。
        /// </summary>
        public string srcPath;

        /// <summary>
        /// 識別した文字を出力するファイルのパス。
        /// </summary>
        public string dstPath;
        #endregion

        #region private field
        /// <summary>
        /// ネイティブ側が持っている間、回収されないように保持するコールバック。
        /// </summary>
        private ProgressCallBack progressCallBack;
        #endregion

        public Form1()
        {
            InitializeComponent();
            // Creating the delegate once makes the instance passed at registration the same one
            // the form keeps referenced for its whole lifetime.
            progressCallBack = UpdateProgress;
        }

        #region Process OCR
        /// <summary>
        /// 画面が表示されたら、UIスレッドの外で識別を始める。
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            Task.Run(() => ProcessOCR());
        }

        /// <summary>
        /// 画像を識別して、終わったら画面を閉じる。
        /// </summary>
        private void ProcessOCR()
        {
            bool result = CmOCRProcessHelper.Init();
            if (result)
            {
                List<IRISRecoginizeLanguageModel> languages;
                CmOCRProcessHelper.GetLanguage(out languages);
                CmOCRProcessHelper.GetProcessProgress(progressCallBack);
                // Only the first language the helper reports is used.
                result = CmOCRProcessHelper.ProcessOCR(new List<string> { srcPath }, dstPath, languages[0].Name);
                CmOCRProcessHelper.UnInit();
            }
            // The result is false when Init fails and also when a run ends through StopProcess, so
            // a cancel shows the same error box before closing.
            BeginInvoke(new Action(() =>
            {
                if (!result)
                {
                    MessageBox.Show(this, "画像の読み取りに失敗しました。", "読み取り", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Close();
            }));
        }
        #endregion

        #region Callback Function
        /// <summary>
        /// ポーショングラフの更新する。
        /// </summary>
        private bool UpdateProgress(Int32 Pos, Int32 Page, Int32 State, Int32 nThreadIndex)
        {
            // Pos is a percentage, for example 50 and then 100 for two pages, which fits the bar's
            // default 0–100 range. BeginInvoke is needed because this runs off the UI thread.
            BeginInvoke(new Action(() => progressBar.Value = Pos));
            return true;
        }

        /// <summary>
        /// 識別を止める。
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // This is called on the UI thread while ProcessOCR is blocked on the pool thread; the
            // run then returns false.
            CmOCRProcessHelper.StopProcess();
        }
        #endregion
    }
}
