using System;
using System.Windows.Forms;

using Jp.Co.Sony.VersionupTool.GUI;

namespace Jp.Co.Sony.VersionupTool.ScenarioControl
{
    /// <summary>
    /// イベント受信ステータス
    /// </summary>
    public enum VTEventProcType
    {
        /// <summary>
        /// 初期化
        /// </summary>
        ScenarioInitialize,
        /// <summary>
        /// デバイス切断
        /// </summary>
        DeviceRemove,
        /// <summary>
        /// デバイス接続
        /// </summary>
        DeviceConnect,
        /// <summary>
        /// デバイス状態変更
        /// </summary>
        DeviceNodeChanged,
        /// <summary>
        /// イベント受信なし
        /// </summary>
        NoEvent = -1
    }

    /// <summary>
    /// シナリオ統括のIF定義
    /// </summary>
    public interface IVTScenarioController : IDisposable
    {
        #region プロパティ・イベント定義

        /// <summary>
        /// プログレスバー更新イベント
        /// </summary>
        event VTProgressUpdate progressEvent;

		/// <summary>
		/// メッセージダイアログ表示イベント
		/// </summary>
		event ShowMessageDialog messageEvent;

        /// <summary>
        /// デバイス状態
        /// </summary>
        Boolean isMain { get; }
        /// <summary>
        /// 製品ID
        /// </summary>
        string productId { set;}
        /// <summary>
        /// バージョン
        /// </summary>
        string version { set; }
        /// <summary>
        /// リブート処理
        /// </summary>
        Boolean isReboot { get; }

        #endregion

        /// <summary>
        /// 処理開始
        /// </summary>
        void execute();

        /// <summary>
        /// [戻る]ボタン、[OK]ボタン、[更新情報]ボタンの
        /// 押下イベント
        /// </summary>
        /// <param name="type">処理概要種別</param>
        void okButtonClick(VTStepProgressType type);

        /// <summary>
        /// [キャンセル]ボタン押下通知
        /// </summary>
        /// <param name="type">処理概要種別</param>
        void cancelButtonClick(VTStepProgressType type);
        
        /// <summary>
        /// イベント受信処理
        /// </summary>
        /// <param name="type">イベント種別</param>
        void eventProc(VTEventProcType type);

        /// <summary>
        /// メッセージの結果処理
        /// </summary>
        /// <param name="result">判断結果</param>
        void messageResult(DialogResult result);
    }
}
