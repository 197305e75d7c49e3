/*
 * Starts the WinForms application on a single-threaded apartment thread and runs the main form's
 * message loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace Jp.Co.Sony.VersionupTool.GUI {
    /// <summary>
    /// アプリケーションの開始
    /// </summary>
    static class Program {
        /// <summary>
        /// メインエントリポイント
        /// </summary>
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new VTMainForm());
        }
    }
}
