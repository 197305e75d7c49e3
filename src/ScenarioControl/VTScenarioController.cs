/*
 * Runs the update scenario, blocking the calling thread: after the licence step it updates
 * connected devices one after another until the user confirms exit. Each pass waits for one target
 * device and checks SERIAL, POWER, MODEL and VERSION from its VTDEVICE.TXT. It then copies the
 * package files into the UPDATE folder, writes REBOOT, waits for the device to leave and return,
 * and checks the new version. The form answers through okButtonClick, cancelButtonClick, eventProc
 * and messageResult, which set fields and wake the waits; an exit confirmation or Dispose ends the
 * scenario with OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Jp.Co.Sony.VersionupTool.CommonUtility;
using Jp.Co.Sony.VersionupTool.DeviceUtility;
using Jp.Co.Sony.VersionupTool.GUI;
using Jp.Co.Sony.VersionupTool.LogUtility;

namespace Jp.Co.Sony.VersionupTool.ScenarioControl
{
    /// <summary>
    /// アップデートシナリオ（ステップを順に実行する）
    /// </summary>
    public class VTScenarioController : IVTScenarioController
    {
        private static IVTLogger _log = VTLogManager.getLogger(typeof(VTScenarioController));

        // デバイスのポーリング間隔(ms)
        private const int POLLING_INTERVAL = 500;
        // 送信ブロックサイズ
        private const int BLOCK_SIZE = 64 * 1024;

        private List<string> _files;
        private string _productId;
        private string _version;
        /// <summary>
        /// True once one target device is connected and its information has been read; cleared at
        /// the start of each pass.
        /// </summary>
        private bool _isMain;
        /// <summary>
        /// True from after sending until the rebooted device is back, so a USBConnectCheck reported
        /// in that span counts as a reboot wait.
        /// </summary>
        private bool _isReboot;
        /// <summary>
        /// Set by Dispose on another thread; each wait checks it on waking and then ends the
        /// scenario.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Set by eventProc on a removal; sendFiles clears it before copying and checks it after
        /// each block read.
        /// </summary>
        private bool _isRemoved;
        // 押されたボタン（OK、Cancel、なしはNone）
        private DialogResult _button = DialogResult.None;
        private DialogResult _result;
        /// <summary>
        /// Woken by button presses, device events and Dispose. As an AutoResetEvent, one Set
        /// releases one wait, and waits also time out every POLLING_INTERVAL.
        /// </summary>
        private AutoResetEvent _inputSignal = new AutoResetEvent(false);
        private AutoResetEvent _messageSignal = new AutoResetEvent(false);
        // 接続中のデバイスのルートと情報
        private string _root;
        /// <summary>
        /// Refreshed by waitDevice and by the AC loop; null means nothing was read, and value()
        /// turns that into empty strings.
        /// </summary>
        private Dictionary<string, string> _device;

        /// <summary>
        /// プログレスバー更新イベント
        /// </summary>
        public event VTProgressUpdate progressEvent;

        /// <summary>
        /// メッセージダイアログ表示イベント
        /// </summary>
        public event ShowMessageDialog messageEvent;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="files">送信するファイル</param>
        public VTScenarioController(List<string> files)
        {
            _files = files;
        }

        /// <summary>
        /// デバイス状態（対象デバイスが接続され識別済み）
        /// </summary>
        public Boolean isMain
        {
            get { return _isMain; }
        }

        /// <summary>
        /// 製品ID
        /// </summary>
        public string productId
        {
            set { _productId = value; }
        }

        /// <summary>
        /// バージョン
        /// </summary>
        public string version
        {
            set { _version = value; }
        }

        /// <summary>
        /// リブート処理中
        /// </summary>
        public Boolean isReboot
        {
            get { return _isReboot; }
        }

        /// <summary>
        /// 処理開始（終了が選ばれるまでデバイスを順に更新する）
        /// </summary>
        public void execute()
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                try
                {
                    // The licence step shows the package's model and version, not the device's,
                    // because no device has been read yet.
                    progress(VTStepProgressType.LisenceAgreement, VTStepButtons.OKCancel, VTGUIMessage.LisenceAgreementText, new string[] { _productId, _version });
                    waitOK();
                    bool isNewPass = false;
                    // Passes never end this loop themselves: a failed check just returns, and the
                    // next pass waits for a new device.
                    while (true)
                    {
                        updateDevice(isNewPass);
                        isNewPass = true;
                    }
                }
                catch (OperationCanceledException)
                {
                    _log.info("scenario end.");
                }
            }
        }

        /// <summary>
        /// 1台のデバイスを更新する（エラーの時はメッセージを出して戻る）
        /// </summary>
        /// <param name="isNewPass">前のデバイスの取り外しと次のデバイスの接続から待つ時true</param>
        private void updateDevice(bool isNewPass)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                _isMain = false;
                if (isNewPass)
                {
                    progress(VTStepProgressType.USBConnectCheck, VTStepButtons.Cancel, VTGUIMessage.NextDeviceText, options());
                    // Zero devices first, then one, so the device just handled must be unplugged
                    // before the next one counts.
                    waitDevice(0);
                    waitDevice(1);
                }
                progress(VTStepProgressType.DeviceDriverCheck, VTStepButtons.Cancel, VTGUIMessage.DeviceDriverCheckText, options());
                waitDevice(1);
                _isMain = true;

                progress(VTStepProgressType.SerialConnectCheck, VTStepButtons.Cancel, VTGUIMessage.SerialConnectCheckText, options());
                // An empty or missing SERIAL ends the pass with a read error, and execute then
                // starts the next pass.
                if (value("SERIAL").Length == 0)
                {
                    showError(VTGUIMessage.DeviceReadErrorMessage);
                    return;
                }

                progress(VTStepProgressType.ACTypeCheck, VTStepButtons.Cancel, VTGUIMessage.ACTypeCheckText, options());
                // Repeats until POWER reads exactly AC; each OK re-reads the file, and a failed
                // read ends the pass.
                while (value("POWER") != "AC")
                {
                    progress(VTStepProgressType.ACTypeCheck, VTStepButtons.OKCancel, VTGUIMessage.ACAdapterText, options());
                    waitOK();
                    if ((_device = VTDeviceManager.readDeviceInfo(_root)) == null)
                    {
                        showError(VTGUIMessage.DeviceReadErrorMessage);
                        return;
                    }
                }

                progress(VTStepProgressType.MachineCheck, VTStepButtons.Cancel, VTGUIMessage.MachineCheckText, options());
                // MODEL must equal the package's product id exactly, including case.
                if (value("MODEL") != _productId)
                {
                    showError(VTGUIMessage.ModelErrorMessage);
                    return;
                }
                // Version compares its fields numerically, so package 1.10 is newer than device
                // 1.9. An unreadable device version is null, which any Version compares greater
                // than, so the update goes ahead.
                if (new Version(_version).CompareTo(deviceVersion()) <= 0)
                {
                    progress(VTStepProgressType.NonStepUp, VTStepButtons.OKCancel, VTGUIMessage.UpToDateText, options());
                    waitOK();
                    return;
                }
                progress(VTStepProgressType.MachineCheck, VTStepButtons.OKCancel, VTGUIMessage.StartUpdateText, options());
                waitOK();

                progress(VTStepProgressType.ExecuteUpdate, VTStepButtons.NoButtons, VTGUIMessage.ExecuteUpdateText, options());
                try
                {
                    sendFiles();
                }
                catch (IOException e)
                {
                    _log.warn("update failed.", e);
                    showError(VTGUIMessage.UpdateErrorMessage);
                    return;
                }

                // Set before USBConnectCheck is reported so the integrated controller reads it as
                // a reboot wait, not a wait for a new device.
                _isReboot = true;
                progress(VTStepProgressType.USBConnectCheck, VTStepButtons.NoButtons, VTGUIMessage.USBConnectCheckText, options());
                // Waits for the device to vanish and reappear, which also re-reads its
                // VTDEVICE.TXT for the version check.
                waitDevice(0);
                waitDevice(1);
                _isReboot = false;

                progress(VTStepProgressType.RebootConnection, VTStepButtons.NoButtons, VTGUIMessage.RebootConnectionText, options());
                progress(VTStepProgressType.ExecuteCheck, VTStepButtons.NoButtons, VTGUIMessage.ExecuteCheckText, options());
                // Version.Equals is exact: 1.2 and 1.2.0 differ, and a null device version never
                // matches.
                if (!new Version(_version).Equals(deviceVersion()))
                {
                    showError(VTGUIMessage.VersionCheckErrorMessage);
                    return;
                }
                // Reaching ExitUpdate counts one updated device in the integrated controller;
                // after OK, the next pass begins.
                progress(VTStepProgressType.ExitUpdate, VTStepButtons.OKCancel, VTGUIMessage.ExitUpdateText, options());
                waitOK();
            }
        }

        /// <summary>
        /// ファイルをデバイスのUPDATEフォルダに送信し、REBOOTを書き込む
        /// </summary>
        private void sendFiles()
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                _isRemoved = false;
                // Total bytes of all files, measured up front so data progress has a fixed
                // maximum.
                long total = 0;
                foreach (string file in _files)
                {
                    total += new FileInfo(file).Length;
                }
                string update = Path.Combine(_root, "UPDATE");
                int sent = 0;
                byte[] buffer = new byte[BLOCK_SIZE];
                for (int i = 0; i < _files.Count; i++)
                {
                    // nowFileStep is the index of the file about to be sent, so it equals the
                    // number of finished files.
                    progressEvent(this, new VTProgressEventArgs { type = VTProgressType.FileProgress, maxCount = _files.Count, nowFileStep = i });
                    if (VTDeviceManager.readDeviceInfo(_root) == null)
                    {
                        throw new IOException("device removed.");
                    }
                    Directory.CreateDirectory(update);
                    using (FileStream source = File.OpenRead(_files[i]))
                    using (FileStream destination = new FileStream(Path.Combine(update, Path.GetFileName(_files[i])), FileMode.Create))
                    {
                        int size;
                        while ((size = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Checked once per block read, so a removal stops the copy within one
                            // 64 KiB block.
                            if (_isRemoved)
                            {
                                throw new IOException("device removed.");
                            }
                            destination.Write(buffer, 0, size);
                            sent += size;
                            // Example: files of 100 KiB and 30 KiB give a total of 133120, with
                            // reports at 65536 and 102400 for the first file, then 133120.
                            progressEvent(this, new VTProgressEventArgs { type = VTProgressType.DataProgress, maxSize = (int)total, nowDataStep = sent });
                        }
                    }
                }
                progressEvent(this, new VTProgressEventArgs { type = VTProgressType.FileProgress, maxCount = _files.Count, nowFileStep = _files.Count });
                // The empty REBOOT file is written only after every file was copied without an
                // exception.
                File.WriteAllText(Path.Combine(_root, "REBOOT"), String.Empty);
            }
        }

        /// <summary>
        /// 対象デバイスの数が指定の数になるまで待つ（1台の時はその情報を読む）
        /// </summary>
        /// <param name="count">デバイスの数</param>
        private void waitDevice(int count)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                // Loops until exactly count devices are found. For one device it also sets _root
                // and reads its information, and it keeps waiting if that read fails; two devices
                // at once never satisfy a wait for one.
                while (VTDeviceManager.searchTargetDevice() != count ||
                    (count == 1 && (_device = VTDeviceManager.readDeviceInfo(_root = VTDeviceManager.targetRoot)) == null))
                {
                    // An OK press during this wait is consumed and ignored, while Cancel can still
                    // end the scenario.
                    waitInput();
                }
            }
        }

        /// <summary>
        /// OKボタンが押されるまで待つ
        /// </summary>
        private void waitOK()
        {
            // Device events and timeouts return false and keep waiting; only an OK press ends the
            // loop.
            while (!waitInput())
            {
            }
        }

        /// <summary>
        /// ボタン・デバイスイベントを待つ（キャンセルは終了の確認）
        /// </summary>
        /// <returns>OKボタンが押された時true</returns>
        private bool waitInput()
        {
            // The timeout makes this a poll: even with no signal, callers re-check the state every
            // 500 ms.
            _inputSignal.WaitOne(POLLING_INTERVAL);
            if (_isDisposed)
            {
                throw new OperationCanceledException();
            }
            DialogResult button;
            // Read and cleared under the same lock the click handlers use, so each press is acted
            // on once.
            lock (this)
            {
                button = _button;
                _button = DialogResult.None;
            }
            // Cancel asks for confirmation: Yes ends the scenario, and No returns false so the
            // caller keeps waiting.
            if (button == DialogResult.Cancel &&
                showMessage(VTGUIMessage.ExitQuestionMessage, VTGUIMessage.ExitQuestionTitle, true) == DialogResult.Yes)
            {
                throw new OperationCanceledException();
            }
            return button == DialogResult.OK;
        }

        /// <summary>
        /// メッセージを表示し、結果を待つ
        /// </summary>
        private DialogResult showMessage(VTGUIMessage message, VTGUIMessage title, bool isQuestion)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                // The handler only queues the dialog; this thread then blocks without a timeout
                // until messageResult or Dispose.
                messageEvent(this, new VTMessageDialogEventArgs(message, title, isQuestion));
                _messageSignal.WaitOne();
                if (_isDisposed)
                {
                    throw new OperationCanceledException();
                }
                return _result;
            }
        }

        /// <summary>
        /// エラーメッセージを表示する
        /// </summary>
        private void showError(VTGUIMessage message)
        {
            showMessage(message, VTGUIMessage.ErrorTitle, false);
        }

        /// <summary>
        /// 進行状態イベントを通知する
        /// </summary>
        private void progress(VTStepProgressType step, VTStepButtons buttons, VTGUIMessage message, string[] options)
        {
            _log.info("step: " + step);
            // Button captions are always the OKButton and ExitButton texts; nowButtons says which
            // buttons apply.
            progressEvent(this, new VTProgressEventArgs
            {
                type = VTProgressType.StepProgress,
                nowStep = step,
                nowButtons = buttons,
                okName = VTMessageManager.getMessage(VTGUIMessage.OKButton),
                cancelName = VTMessageManager.getMessage(VTGUIMessage.ExitButton),
                nowMessage = VTMessageManager.getMessage(message),
                options = options
            });
        }

        /// <summary>
        /// 接続中のデバイスの機種とバージョン
        /// </summary>
        private string[] options()
        {
            return new string[] { value("MODEL"), value("VERSION") };
        }

        /// <summary>
        /// 接続中のデバイスの情報（ない時は空文字）
        /// </summary>
        private string value(string key)
        {
            string value = null;
            if (_device != null)
            {
                // TryGetValue leaves value null for a missing key, and that null becomes an empty
                // string below.
                _device.TryGetValue(key, out value);
            }
            return value ?? String.Empty;
        }

        /// <summary>
        /// 接続中のデバイスのバージョン（読めない時null）
        /// </summary>
        private Version deviceVersion()
        {
            Version version;
            return Version.TryParse(value("VERSION"), out version) ? version : null;
        }

        /// <summary>
        /// [OK]ボタン押下通知
        /// </summary>
        /// <param name="type">処理概要種別</param>
        public void okButtonClick(VTStepProgressType type)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                // A later press, before the scenario reads the field, replaces the earlier one.
                lock (this)
                {
                    _button = DialogResult.OK;
                }
                _inputSignal.Set();
            }
        }

        /// <summary>
        /// [キャンセル]ボタン押下通知
        /// </summary>
        /// <param name="type">処理概要種別</param>
        public void cancelButtonClick(VTStepProgressType type)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                lock (this)
                {
                    _button = DialogResult.Cancel;
                }
                _inputSignal.Set();
            }
        }

        /// <summary>
        /// イベント受信処理
        /// </summary>
        /// <param name="type">イベント種別</param>
        public void eventProc(VTEventProcType type)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                // Every device event wakes the scenario so it searches again at once; only a
                // removal sets the flag that sendFiles checks.
                if (type == VTEventProcType.DeviceRemove)
                {
                    _isRemoved = true;
                }
                _inputSignal.Set();
            }
        }

        /// <summary>
        /// メッセージの結果処理
        /// </summary>
        /// <param name="result">判断結果</param>
        public void messageResult(DialogResult result)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                _result = result;
                _messageSignal.Set();
            }
        }

        /// <summary>
        /// 処理を終える
        /// </summary>
        public void Dispose()
        {
            // The flag is set before both events so that whichever wait the scenario thread is in
            // sees it on waking and throws OperationCanceledException.
            _isDisposed = true;
            _inputSignal.Set();
            _messageSignal.Set();
        }
    }
}
