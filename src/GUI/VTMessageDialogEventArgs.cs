/*
 * Carries a dialog request from the scenario thread to the form. The text and title are looked up
 * when the arguments are built, and the question flag picks the buttons and icon. VTExitEventArgs
 * holds no data and only marks an exit request.
 */
using System;
using System.Windows.Forms;
using Jp.Co.Sony.VersionupTool.CommonUtility;

namespace Jp.Co.Sony.VersionupTool.GUI {
    /// <summary>
    /// メッセージダイアログ表示イベントのデリゲート
    /// </summary>
    public delegate void ShowMessageDialog(object sender, VTMessageDialogEventArgs e);

    /// <summary>
    /// メッセージダイアログ表示イベント
    /// </summary>
    public class VTMessageDialogEventArgs : EventArgs {
        public string message { get; private set; }
        public string title { get; private set; }
        public MessageBoxButtons state { get; private set; }
        public MessageBoxIcon icon { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="title">タイトル</param>
        /// <param name="isQuestion">Yes/Noの質問か</param>
        public VTMessageDialogEventArgs(VTGUIMessage message, VTGUIMessage title, bool isQuestion) {
            this.message = VTMessageManager.getMessage(message);
            this.title = VTMessageManager.getMessage(title);
            // A question gets Yes/No with a question icon; anything else gets a single OK with an
            // exclamation icon.
            state = isQuestion ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            icon = isQuestion ? MessageBoxIcon.Question : MessageBoxIcon.Exclamation;
        }
    }

    /// <summary>
    /// アプリケーション終了イベント
    /// </summary>
    public class VTExitEventArgs : EventArgs {
    }
}
