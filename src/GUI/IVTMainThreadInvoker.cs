namespace Jp.Co.Sony.VersionupTool.GUI {
    /// <summary>
    /// 別スレッドからメインスレッド（GUI）への依頼のIF定義
    /// </summary>
    public interface IVTMainThreadInvoker {
        /// <summary>
        /// メッセージ表示依頼
        /// </summary>
        /// <param name="e">メッセージイベント</param>
        void messageinvoke(VTMessageDialogEventArgs e);

        /// <summary>
        /// アプリケーション終了依頼
        /// </summary>
        /// <param name="e">終了イベント</param>
        void applicationExitInvoke(VTExitEventArgs e);
    }
}
