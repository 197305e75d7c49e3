/*
 * Connects the scenario thread with the main form. executeScenario starts a background thread that
 * loads the package, runs the scenario and finally asks the form to exit. Scenario notices are
 * only queued here; the form drains them through nowEventArgs and deQueue. Buttons, device events
 * and dialog answers come back through onClick, deviceEvent and messageResult, which forward them
 * to the scenario.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Jp.Co.Sony.VersionupTool.GUI;
using Jp.Co.Sony.VersionupTool.LogUtility;
using Jp.Co.Sony.VersionupTool.PackageUtility;

namespace Jp.Co.Sony.VersionupTool.ScenarioControl
{
    /// <summary>
    /// シナリオ統括（シナリオスレッドとメインフォームの仲介）
    /// </summary>
    public class VTScenarioIntegratedController : IDisposable
    {
        private static IVTLogger _log = VTLogManager.getLogger(typeof(VTScenarioIntegratedController));

        private IVTMainThreadInvoker _invoker;
        private IVTScenarioController _scenario;
        /// <summary>
        /// A List, not a Queue, so onProgress can replace a waiting file or data notice in place.
        /// </summary>
        private List<VTProgressEventArgs> _progressQueue = new List<VTProgressEventArgs>();
        private Queue<VTMessageDialogEventArgs> _messageQueue = new Queue<VTMessageDialogEventArgs>();
        private AutoResetEvent _messageSignal = new AutoResetEvent(false);
        /// <summary>
        /// Counts ExitUpdate steps, which are devices whose new version was confirmed.
        /// </summary>
        private int _updateCount;
        /// <summary>
        /// Taken from the scenario's isReboot each time USBConnectCheck is reported.
        /// </summary>
        private bool _isRestart;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="invoker">メインスレッドへの依頼先</param>
        public VTScenarioIntegratedController(IVTMainThreadInvoker invoker)
        {
            _invoker = invoker;
        }

        /// <summary>
        /// 次の進行状態イベント（ない時null）
        /// </summary>
        public VTProgressEventArgs nowEventArgs
        {
            get
            {
                lock (_progressQueue)
                {
                    if (_progressQueue.Count == 0)
                    {
                        return null;
                    }
                    VTProgressEventArgs e = _progressQueue[0];
                    // Removed from the front, so notices come out in the order they were queued.
                    _progressQueue.RemoveAt(0);
                    return e;
                }
            }
        }

        /// <summary>
        /// 次のメッセージダイアログ（ない時null）
        /// </summary>
        public VTMessageDialogEventArgs deQueue
        {
            get
            {
                lock (_messageQueue)
                {
                    return _messageQueue.Count == 0 ? null : _messageQueue.Dequeue();
                }
            }
        }

        /// <summary>
        /// 更新したデバイスの数
        /// </summary>
        public int updateCount
        {
            get { return _updateCount; }
        }

        /// <summary>
        /// USB再接続確認が新しいデバイスを待つ時true（リブート待ちの時false）
        /// </summary>
        public bool isRestart
        {
            get { return _isRestart; }
        }

        /// <summary>
        /// シナリオスレッドを開始する
        /// </summary>
        public void executeScenario()
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                Thread thread = new Thread(run);
                // Runs in the background, so this thread doesn't keep the process alive once the
                // form has closed.
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// シナリオスレッド（パッケージを読み込み、シナリオを実行し、終了を依頼する）
        /// </summary>
        private void run()
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                try
                {
                    // The package is read from the Package folder beside the executable; any error
                    // there shows one message and skips the scenario.
                    VTPackage package = new VTPackage(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Package"));
                    if (package.errorType != VTPackageErrorType.NoError)
                    {
                        showMessage(new VTMessageDialogEventArgs(VTGUIMessage.PackageErrorMessage, VTGUIMessage.ErrorTitle, false));
                    }
                    else
                    {
                        _scenario = new VTScenarioController(package.files);
                        _scenario.productId = package.productId;
                        _scenario.version = package.version;
                        // Handlers are attached before execute, which blocks until the scenario
                        // ends.
                        _scenario.progressEvent += onProgress;
                        _scenario.messageEvent += onMessage;
                        _scenario.execute();
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the package or the scenario is logged as fatal and
                    // reported with the application exception message.
                    _log.fatal("scenario throws.", e);
                    showMessage(new VTMessageDialogEventArgs(VTGUIMessage.ApplicationExceptionMessage, VTGUIMessage.ApplicationExceptionTitle, false));
                }
                // Exit is requested on every path (package error, scenario end or exception), each
                // time after any dialog was answered.
                _invoker.applicationExitInvoke(new VTExitEventArgs());
            }
        }

        /// <summary>
        /// メッセージを表示し、結果を待つ
        /// </summary>
        private void showMessage(VTMessageDialogEventArgs e)
        {
            // Reset first so that a Set left over from an earlier dialog answer doesn't release
            // this wait at once.
            _messageSignal.Reset();
            onMessage(this, e);
            _messageSignal.WaitOne();
        }

        /// <summary>
        /// シナリオの進行状態イベント（ファイル・データの進捗は待機中の同じ種別を置き換える）
        /// </summary>
        private void onProgress(object sender, VTProgressEventArgs e)
        {
            lock (_progressQueue)
            {
                if (e.type == VTProgressType.StepProgress)
                {
                    if (e.nowStep == VTStepProgressType.ExitUpdate)
                    {
                        // ExitUpdate is reported only after the new version checked out, so it
                        // counts one updated device.
                        _updateCount++;
                    }
                    if (e.nowStep == VTStepProgressType.USBConnectCheck)
                    {
                        // onProgress runs on the scenario thread inside its progress call, so
                        // isReboot holds its current value here: false while waiting for the next
                        // device, true during the reboot wait.
                        _isRestart = !_scenario.isReboot;
                    }
                }
                else
                {
                    // Example: with a queue of Step, Data, File and a new Data notice, the last
                    // Data is at 1 and the last Step at 0; since 1 > 0, that Data entry is
                    // replaced. With no Data after the last Step (or none at all, -1 against -1),
                    // the notice is appended, which keeps step order.
                    int index = _progressQueue.FindLastIndex(waiting => waiting.type == e.type);
                    if (index > _progressQueue.FindLastIndex(waiting => waiting.type == VTProgressType.StepProgress))
                    {
                        // Replacing keeps the queue from growing by one entry per 64 KiB block
                        // when only the newest count matters.
                        _progressQueue[index] = e;
                        return;
                    }
                }
                _progressQueue.Add(e);
            }
        }

        /// <summary>
        /// シナリオのメッセージダイアログ表示イベント
        /// </summary>
        private void onMessage(object sender, VTMessageDialogEventArgs e)
        {
            lock (_messageQueue)
            {
                _messageQueue.Enqueue(e);
            }
        }

        /// <summary>
        /// ボタン押下
        /// </summary>
        /// <param name="step">現在のステップ</param>
        /// <param name="isOK">OKボタンの時true、キャンセルボタンの時false</param>
        public void onClick(VTStepProgressType step, bool isOK)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                if (isOK)
                {
                    _scenario.okButtonClick(step);
                }
                else
                {
                    _scenario.cancelButtonClick(step);
                }
            }
        }

        /// <summary>
        /// デバイスイベント
        /// </summary>
        /// <param name="type">イベント種別</param>
        public void deviceEvent(VTEventProcType type)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                // The scenario exists only after the package has loaded on the other thread, so
                // events before that are dropped.
                if (_scenario != null)
                {
                    _scenario.eventProc(type);
                }
            }
        }

        /// <summary>
        /// メッセージの結果
        /// </summary>
        /// <param name="result">判断結果</param>
        public void messageResult(DialogResult result)
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                if (_scenario != null)
                {
                    _scenario.messageResult(result);
                }
                // Always set, to release run's own showMessage, which waits on package and
                // exception dialogs.
                _messageSignal.Set();
            }
        }

        /// <summary>
        /// シナリオスレッドを終える
        /// </summary>
        public void Dispose()
        {
            using (VTLogManager.getMethodLogger(_log))
            {
                if (_scenario != null)
                {
                    // Disposing wakes the scenario's waits, so its thread ends and then requests
                    // exit.
                    _scenario.Dispose();
                }
            }
        }
    }
}
