/*
 * Shows a device version-update run and connects the user to a scenario controller, which reports
 * progress and queues message requests. The constructor fills the static texts and attaches
 * handlers to the static Application modal and exception events. onLoad creates the controller and
 * starts two timers. The one-shot start timer launches the scenario, and the update timer polls
 * the controller to apply progress, show queued message boxes and carry out a pending exit.
 * WndProc passes device arrival, removal and node-change notices to the controller. The form
 * refuses to close until _isEnding is set, and that flag is turned into an actual close only on an
 * update tick.
 */
using System;
using System.Management;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.Security.Permissions;
using Jp.Co.Sony.VersionupTool.ScenarioControl;
using Jp.Co.Sony.VersionupTool.CommonUtility;
using Jp.Co.Sony.VersionupTool.DeviceUtility;
using Jp.Co.Sony.VersionupTool.LogUtility;

namespace Jp.Co.Sony.VersionupTool.GUI {
    /// <summary>
    /// VersionUpTool メインフォームクラス
    /// </summary>
    public class VTMainForm : Form, IVTMainThreadInvoker {

        // Win32 API WM_DEVICECHANGE
        private const int WM_DEVICECHANGE = 0x219;
        /// <summary>
        /// Compared against WParam of WM_DEVICECHANGE in WndProc; any other DBT code is ignored.
        /// </summary>
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVNODES_CHANGED = 0x07;

        // Win32 API ウインドウメッセージ
        private const int WM_CREATE  = 0x1;         //生成時

        /// <summary>
        /// Positions in VTProgressEventArgs.options read by updateUIObject; every case that reads
        /// them needs an array of at least two entries, machine name first and version second.
        /// </summary>
        private const int MACHINE_NAME_INDEX = 0;   //機種
        private const int VERSION_INDEX = 1;        //バージョン

        /// <summary>
        /// Texts put back on a button whenever buttonControl disables it or shows only the other
        /// button.
        /// </summary>
        private const string DEFAULT_OK_TEXT = "OK";
        private const string DEFAULT_CANCEL_TEXT = "Exit";

        // ログ出力クラスのインスタンス
        private static IVTLogger _log = VTLogManager.getLogger(typeof(VTMainForm));
        #region フォーム項目

        /// <summary>
        /// Owns both timers, which are created with it as container, so Dispose(true) disposes them
        /// along with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label _toolNameLabel;
        private System.Windows.Forms.Label _appVerionLabel;
        private System.Windows.Forms.Label _copyrightLabel;
        private System.Windows.Forms.TextBox _messageTextBox;

        private System.Windows.Forms.Label _fileCountProgressLabel;
        private System.Windows.Forms.ProgressBar _fileCountProgressBar;
        private System.Windows.Forms.ProgressBar _transmissionDataProgressBar;
        private System.Windows.Forms.Label _transmissionDataLabel;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;

        private System.Windows.Forms.Label _nextVersionLabel;
        private System.Windows.Forms.Label _nextVersionValueLabel;
        private System.Windows.Forms.Label _machineVersionLabel;
        private System.Windows.Forms.Label _machineVersionValueLabel;
        private System.Windows.Forms.Label _versionupCountLabel;
        private System.Windows.Forms.Label _versionupCountValueLabel;
        private VTStepPanel _stepPanel;
        /// <summary>
        /// Fires once, 1000 ms after onLoad starts it, because onThreadKick stops it before running
        /// the scenario.
        /// </summary>
        private System.Windows.Forms.Timer _startTimer;
        private Label _fileRateProgressLabel;
        private Label _transmissionRateProgressLabel;
        private Label _objectEquipmentLabel;
        private Label _connectedEquipmentLabel;
        private Label _objectEquipmentValueLabel;
        private Label _connectedEquipmentValueLabel;
        /// <summary>
        /// Has no Interval set, so it ticks at the WinForms Timer default; every tick polls the
        /// controller in onUpdateUI.
        /// </summary>
        private System.Windows.Forms.Timer _updateUITimer;
        #endregion

        // シナリオコントローラー
        private VTScenarioIntegratedController _con;
        // モーダル表示中
        private bool _isDispModal;
        // 終了要求
        private bool _isEnding;
        // ボタン処理実行中
        private bool _isClickExec;

        /// <summary>
        /// リソース解放
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            // Only a managed dispose releases the container and the timers it holds.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// フォーム作成メソッド
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this._toolNameLabel = new System.Windows.Forms.Label();
            this._appVerionLabel = new System.Windows.Forms.Label();
            this._copyrightLabel = new System.Windows.Forms.Label();
            this._messageTextBox = new System.Windows.Forms.TextBox();
            this._fileCountProgressLabel = new System.Windows.Forms.Label();
            this._fileCountProgressBar = new System.Windows.Forms.ProgressBar();
            this._transmissionDataProgressBar = new System.Windows.Forms.ProgressBar();
            this._transmissionDataLabel = new System.Windows.Forms.Label();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._nextVersionLabel = new System.Windows.Forms.Label();
            this._nextVersionValueLabel = new System.Windows.Forms.Label();
            this._machineVersionLabel = new System.Windows.Forms.Label();
            this._machineVersionValueLabel = new System.Windows.Forms.Label();
            this._versionupCountLabel = new System.Windows.Forms.Label();
            this._versionupCountValueLabel = new System.Windows.Forms.Label();
            this._startTimer = new System.Windows.Forms.Timer(this.components);
            this._fileRateProgressLabel = new System.Windows.Forms.Label();
            this._transmissionRateProgressLabel = new System.Windows.Forms.Label();
            this._objectEquipmentLabel = new System.Windows.Forms.Label();
            this._connectedEquipmentLabel = new System.Windows.Forms.Label();
            this._objectEquipmentValueLabel = new System.Windows.Forms.Label();
            this._connectedEquipmentValueLabel = new System.Windows.Forms.Label();
            this._updateUITimer = new System.Windows.Forms.Timer(this.components);
            this._stepPanel = new VTStepPanel();
            this.SuspendLayout();
            // 
            // toolNameLabel
            //
            this._toolNameLabel.AutoSize = true;
            this._toolNameLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._toolNameLabel.Location = new System.Drawing.Point(12, 9);
            this._toolNameLabel.Name = "_toolNameLabel";
            this._toolNameLabel.Size = new System.Drawing.Size(56, 12);
            this._toolNameLabel.TabIndex = 0;
            this._toolNameLabel.Text = "ToolName";
            // 
            // appVerionLabel
            //
            this._appVerionLabel.AutoSize = true;
            this._appVerionLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._appVerionLabel.Location = new System.Drawing.Point(12, 25);
            this._appVerionLabel.Name = "_appVerionLabel";
            this._appVerionLabel.Size = new System.Drawing.Size(44, 12);
            this._appVerionLabel.TabIndex = 1;
            this._appVerionLabel.Text = "Version";
            // 
            // copyrightLabel
            // 
            this._copyrightLabel.AutoSize = true;
            this._copyrightLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._copyrightLabel.Location = new System.Drawing.Point(12, 41);
            this._copyrightLabel.Name = "_copyrightLabel";
            this._copyrightLabel.Size = new System.Drawing.Size(54, 12);
            this._copyrightLabel.TabIndex = 2;
            this._copyrightLabel.Text = "Copyright";
            // 
            // messageTextBox
            // 
            this._messageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._messageTextBox.Location = new System.Drawing.Point(224, 93);
            this._messageTextBox.MaxLength = 0;
            this._messageTextBox.Multiline = true;
            this._messageTextBox.Name = "_messageTextBox";
            this._messageTextBox.ReadOnly = true;
            this._messageTextBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._messageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._messageTextBox.ShortcutsEnabled = false;
            this._messageTextBox.Size = new System.Drawing.Size(408, 229);
            this._messageTextBox.TabIndex = 10;
            this._messageTextBox.TabStop = false;
            // 
            // fileCountProgressLabel
            // 
            this._fileCountProgressLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))); 
            this._fileCountProgressLabel.AutoSize = true;
            this._fileCountProgressLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._fileCountProgressLabel.Location = new System.Drawing.Point(12, 331);
            this._fileCountProgressLabel.Name = "_fileCountProgressLabel";
            this._fileCountProgressLabel.Size = new System.Drawing.Size(69, 12);
            this._fileCountProgressLabel.TabIndex = 13;
            this._fileCountProgressLabel.Text = "FileProgress";
            // 
            // fileCountProgressBar
            // 
            this._fileCountProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)) ;
            this._fileCountProgressBar.Location = new System.Drawing.Point(14, 346);
            this._fileCountProgressBar.Name = "_fileCountProgressBar";
            this._fileCountProgressBar.Size = new System.Drawing.Size(618, 27);
            this._fileCountProgressBar.TabIndex = 14;
            // 
            // transmissionDataProgressBar
            // 
            this._transmissionDataProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this._transmissionDataProgressBar.Location = new System.Drawing.Point(14, 391);
            this._transmissionDataProgressBar.Name = "_transmissionDataProgressBar";
            this._transmissionDataProgressBar.Size = new System.Drawing.Size(618, 27);
            this._transmissionDataProgressBar.TabIndex = 16;
            // 
            // transmissionDataLabel
            // 
            this._transmissionDataLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._transmissionDataLabel.AutoSize = true;
            this._transmissionDataLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._transmissionDataLabel.Location = new System.Drawing.Point(12, 376);
            this._transmissionDataLabel.Name = "_transmissionDataLabel";
            this._transmissionDataLabel.Size = new System.Drawing.Size(97, 12);
            this._transmissionDataLabel.TabIndex = 15;
            this._transmissionDataLabel.Text = "TransmissionData";
            // 
            // okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.Enabled = false;
            this._okButton.Location = new System.Drawing.Point(644, 9);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(81, 23);
            this._okButton.TabIndex = 11;
            this._okButton.Text = DEFAULT_OK_TEXT;
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this.onOKClick);
            // 
            // cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.Enabled = false;
            this._cancelButton.Location = new System.Drawing.Point(644, 45);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(81, 23);
            this._cancelButton.TabIndex = 12;
            this._cancelButton.Text = DEFAULT_CANCEL_TEXT;
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this.onCancelClick);
            // 
            // nextVersionLabel
            // 
            this._nextVersionLabel.AutoSize = true;
            this._nextVersionLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._nextVersionLabel.Location = new System.Drawing.Point(320, 41);
            this._nextVersionLabel.Name = "_nextVersionLabel";
            this._nextVersionLabel.Size = new System.Drawing.Size(91, 12);
            this._nextVersionLabel.TabIndex = 3;
            this._nextVersionLabel.Text = "NextVersionTitle";
            // 
            // nextVersionValueLabel
            // 
            this._nextVersionValueLabel.AutoSize = true;
            this._nextVersionValueLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._nextVersionValueLabel.Location = new System.Drawing.Point(534, 41);
            this._nextVersionValueLabel.Name = "_nextVersionValueLabel";
            this._nextVersionValueLabel.Size = new System.Drawing.Size(50, 12);
            this._nextVersionValueLabel.TabIndex = 6;
            this._nextVersionValueLabel.Text = "NVValue";
            // 
            // machineVersionLabel 
            // 
            this._machineVersionLabel.AutoSize = true;
            this._machineVersionLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._machineVersionLabel.Location = new System.Drawing.Point(320, 57);
            this._machineVersionLabel.Name = "_machineVersionLabel";
            this._machineVersionLabel.Size = new System.Drawing.Size(109, 12);
            this._machineVersionLabel.TabIndex = 4;
            this._machineVersionLabel.Text = "MachineVersionTitle";
            // 
            // machineVersionValueLabel
            // 
            this._machineVersionValueLabel.AutoSize = true;
            this._machineVersionValueLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._machineVersionValueLabel.Location = new System.Drawing.Point(534, 57);
            this._machineVersionValueLabel.Name = "_machineVersionValueLabel";
            this._machineVersionValueLabel.Size = new System.Drawing.Size(51, 12);
            this._machineVersionValueLabel.TabIndex = 7;
            this._machineVersionValueLabel.Text = "MVValue";
            // 
            // versionupCountLabel
            // 
            this._versionupCountLabel.AutoSize = true;
            this._versionupCountLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._versionupCountLabel.Location = new System.Drawing.Point(320, 73);
            this._versionupCountLabel.Name = "_versionupCountLabel";
            this._versionupCountLabel.Size = new System.Drawing.Size(88, 12);
            this._versionupCountLabel.TabIndex = 5;
            this._versionupCountLabel.Text = "VersionUpCount";
            // 
            // versionupCountValueLabel
            // 
            this._versionupCountValueLabel.AutoSize = true;
            this._versionupCountValueLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._versionupCountValueLabel.Location = new System.Drawing.Point(534, 73);
            this._versionupCountValueLabel.Name = "_versionupCountValueLabel";
            this._versionupCountValueLabel.Size = new System.Drawing.Size(58, 12);
            this._versionupCountValueLabel.TabIndex = 8;
            this._versionupCountValueLabel.Text = "VUCValue";
            // 
            // startTimer
            // 
            this._startTimer.Interval = 1000;
            this._startTimer.Tick += new System.EventHandler(this.onThreadKick);
            // 
            // fileRateProgressLabel
            // 
            this._fileRateProgressLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._fileRateProgressLabel.AutoSize = true;
            this._fileRateProgressLabel.BackColor = System.Drawing.Color.Transparent;
            this._fileRateProgressLabel.Font = new System.Drawing.Font("Lucida Console", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._fileRateProgressLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._fileRateProgressLabel.Location = new System.Drawing.Point(291, 355);
            this._fileRateProgressLabel.Name = "_fileRateProgressLabel";
            this._fileRateProgressLabel.Size = new System.Drawing.Size(54, 12);
            this._fileRateProgressLabel.TabIndex = 17;
            this._fileRateProgressLabel.Text = "  0.00%";
            this._fileRateProgressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // transmissionRateProgressLabel
            // 
            this._transmissionRateProgressLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._transmissionRateProgressLabel.AutoSize = true;
            this._transmissionRateProgressLabel.BackColor = System.Drawing.Color.Transparent;
            this._transmissionRateProgressLabel.Font = new System.Drawing.Font("Lucida Console", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._transmissionRateProgressLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._transmissionRateProgressLabel.Location = new System.Drawing.Point(291, 400);
            this._transmissionRateProgressLabel.Name = "_transmissionRateProgressLabel";
            this._transmissionRateProgressLabel.Size = new System.Drawing.Size(54, 12);
            this._transmissionRateProgressLabel.TabIndex = 18;
            this._transmissionRateProgressLabel.Text = "  0.00%";
            this._transmissionRateProgressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // objectEquipmentLabel
            // 
            this._objectEquipmentLabel.AutoSize = true;
            this._objectEquipmentLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._objectEquipmentLabel.Location = new System.Drawing.Point(320, 9);
            this._objectEquipmentLabel.Name = "_objectEquipmentLabel";
            this._objectEquipmentLabel.Size = new System.Drawing.Size(114, 12);
            this._objectEquipmentLabel.TabIndex = 19;
            this._objectEquipmentLabel.Text = "ObjectEquipmentTitle";
            // 
            // connectedEquipmentLabel
            // 
            this._connectedEquipmentLabel.AutoSize = true;
            this._connectedEquipmentLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._connectedEquipmentLabel.Location = new System.Drawing.Point(320, 25);
            this._connectedEquipmentLabel.Name = "_connectedEquipmentLabel";
            this._connectedEquipmentLabel.Size = new System.Drawing.Size(135, 12);
            this._connectedEquipmentLabel.TabIndex = 20;
            this._connectedEquipmentLabel.Text = "ConnectedEquipmentTitle";
            // 
            // objectEquipmentValueLabel
            // 
            this._objectEquipmentValueLabel.AutoSize = true;
            this._objectEquipmentValueLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._objectEquipmentValueLabel.Location = new System.Drawing.Point(534, 9);
            this._objectEquipmentValueLabel.Name = "_objectEquipmentValueLabel";
            this._objectEquipmentValueLabel.Size = new System.Drawing.Size(61, 12);
            this._objectEquipmentValueLabel.TabIndex = 21;
            this._objectEquipmentValueLabel.Text = "O・E・Value";
            // 
            // connectedEquipmentValueLabel
            // 
            this._connectedEquipmentValueLabel.AutoSize = true;
            this._connectedEquipmentValueLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._connectedEquipmentValueLabel.Location = new System.Drawing.Point(534, 25);
            this._connectedEquipmentValueLabel.Name = "_connectedEquipmentValueLabel";
            this._connectedEquipmentValueLabel.Size = new System.Drawing.Size(61, 12);
            this._connectedEquipmentValueLabel.TabIndex = 22;
            this._connectedEquipmentValueLabel.Text = "C・E・Value";
            // 
            // updateUITimer
            // 
            this._updateUITimer.Tick += new System.EventHandler(this.onUpdateUI);
            // 
            // stepPanel
            //      
            this._stepPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this._stepPanel.AutoScroll = true;
            this._stepPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._stepPanel.Location = new System.Drawing.Point(14, 93);
            this._stepPanel.Name = "_stepPanel";            
            this._stepPanel.Size = new System.Drawing.Size(204, 229);
            this._stepPanel.TabIndex = 9;      
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(737, 436);
            this.ControlBox = false;
            this.Controls.Add(this._connectedEquipmentValueLabel);
            this.Controls.Add(this._objectEquipmentValueLabel);
            this.Controls.Add(this._connectedEquipmentLabel);
            this.Controls.Add(this._objectEquipmentLabel);
            this.Controls.Add(this._transmissionRateProgressLabel);
            this.Controls.Add(this._fileRateProgressLabel);
            this.Controls.Add(this._stepPanel);
            this.Controls.Add(this._versionupCountValueLabel);
            this.Controls.Add(this._versionupCountLabel);
            this.Controls.Add(this._machineVersionValueLabel);
            this.Controls.Add(this._machineVersionLabel);
            this.Controls.Add(this._nextVersionValueLabel);
            this.Controls.Add(this._nextVersionLabel);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._transmissionDataProgressBar);
            this.Controls.Add(this._transmissionDataLabel);
            this.Controls.Add(this._fileCountProgressBar);
            this.Controls.Add(this._fileCountProgressLabel);
            this.Controls.Add(this._messageTextBox);
            this.Controls.Add(this._copyrightLabel);
            this.Controls.Add(this._appVerionLabel);
            this.Controls.Add(this._toolNameLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(745, 470);
            this.Name = "VTMainForm";
            this.Text = " ";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.onClosing);
            this.Load += new System.EventHandler(this.onLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// フォーム作成
        /// </summary>
        public VTMainForm() {
            using (VTLogManager.getMethodLogger(_log)) {

                // Must run first, because every line below writes to controls it creates.
                InitializeComponent();

                // メインフォームのタイトルテキストを設定
                this.Text = VTMessageManager.getMessage(VTGUIMessage.MainFormTitle);
                _toolNameLabel.Text = VTMessageManager.getMessage(VTGUIMessage.ApplicationName);
                // Taken from the executing assembly, so the shown version is this tool's version
                // and not the device's.
                Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

                _appVerionLabel.Text = String.Format("{0} {1}.{2}.{3}.{4:00}",
                    VTMessageManager.getMessage(VTGUIMessage.AppVersionLabel),
                    assemblyVersion.Major,
                    assemblyVersion.Minor,
                    assemblyVersion.Build,
                    assemblyVersion.Revision);

                // The cast result is used directly, so the assembly must carry an
                // AssemblyCopyrightAttribute.
                AssemblyCopyrightAttribute copyRightAttribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(
                            Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
                _copyrightLabel.Text = copyRightAttribute.Copyright;

                _objectEquipmentLabel.Text = VTMessageManager.getMessage(VTGUIMessage.ObjectEquipmentLabel);
                _connectedEquipmentLabel.Text = VTMessageManager.getMessage(VTGUIMessage.ConnectedEquipmentLabel);
                _nextVersionLabel.Text = VTMessageManager.getMessage(VTGUIMessage.NextVersion);
                _machineVersionLabel.Text = VTMessageManager.getMessage(VTGUIMessage.MachineVersion);
                _versionupCountLabel.Text = VTMessageManager.getMessage(VTGUIMessage.UpdateMachineCount);

                // Value labels start empty and are filled by updateUIObject as steps report
                // machine name and version.
                _objectEquipmentValueLabel.Text = string.Empty;
                _connectedEquipmentValueLabel.Text = string.Empty;
                _nextVersionValueLabel.Text = string.Empty;
                _machineVersionValueLabel.Text = string.Empty;
                // The update count starts at "0" and is replaced with _con.updateCount at
                // ExitUpdate.
                _versionupCountValueLabel.Text = "0";
                
                _fileCountProgressLabel.Text = VTMessageManager.getMessage(VTGUIMessage.NumberOfFileLabel);
                _transmissionDataLabel.Text = VTMessageManager.getMessage(VTGUIMessage.TransmissionDataLabel);
                _stepPanel.setLabel();
                // The percent label is moved onto the progress bar so its transparent background
                // shows the bar behind it.
                _fileRateProgressLabel.Parent = _fileCountProgressBar;
                // Converts the form-relative position to bar-relative; 291-14 and 355-346 give
                // (277, 9) inside the file bar.
                _fileRateProgressLabel.Location = new Point(_fileRateProgressLabel.Left - _fileCountProgressBar.Left, _fileRateProgressLabel.Top - _fileCountProgressBar.Top);
                _transmissionRateProgressLabel.Parent = _transmissionDataProgressBar;
                // The same conversion for the transmission label: (291-14, 400-391) gives (277,
                // 9).
                _transmissionRateProgressLabel.Location = new Point(_transmissionRateProgressLabel.Left - _transmissionDataProgressBar.Left, _transmissionRateProgressLabel.Top - _transmissionDataProgressBar.Top);

                // These are static Application events, so they keep this form reachable until
                // exitUpdate detaches them.
                Application.EnterThreadModal += new EventHandler(enterThreadModal);
                Application.LeaveThreadModal += new EventHandler(leaveThreadModal);
                // Unhandled UI-thread exceptions are sent to applicationThreadExceptionCallBack,
                // which ends the tool.
                Application.ThreadException += new ThreadExceptionEventHandler(applicationThreadExceptionCallBack); 

            }
        }

        /// <summary>
        /// モーダル内表示終了
        /// </summary>
        private void leaveThreadModal(object sender, EventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {
                // Clearing the flag lets the next onUpdateUI tick take another queued message.
                _isDispModal = false;
            }
        }

        /// <summary>
        /// モーダル内表示
        /// </summary>
        private void enterThreadModal(object sender, EventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {
                // While set, onUpdateUI leaves queued messages alone, so message boxes never
                // stack.
                _isDispModal = true;
            }
        }

        /// <summary>
        /// フォームロード処理
        /// </summary>
        private void onLoad(object sender, EventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {

                // Rescales the layout to the current DPI, because AutoScaleMode is Dpi with a
                // 96-dpi design base.
                this.PerformAutoScale();

                // シナリオコントローラーを初期化
                _con = new VTScenarioIntegratedController(this);

                // The controller must exist before either timer ticks, because both handlers use
                // _con.
                _startTimer.Start();
                _updateUITimer.Start();
            }
        }

        /// <summary>
        /// スレッド処理開始
        /// </summary>
        private void onThreadKick(object sender, EventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {
                // Stopping first makes the scenario start once; later ticks of this timer never
                // happen.
                _startTimer.Stop();

                // バージョンアップシナリオを実行する
                _con.executeScenario();
            }
        }

        #region IVTMainThreadInvoker メンバ

        /// <summary>
        /// メッセージ表示イベント
        /// </summary>
        /// <param name="e"></param>
        private DialogResult showMessage(VTMessageDialogEventArgs e) {
            // Blocks until the user closes the box, and returns the pressed button for the
            // controller.
            using (VTLogManager.getMethodLogger(_log)) {

                // メッセージ表示
                return MessageBox.Show(
                        e.message, 
                        e.title, 
                        e.state, 
                        e.icon);
            }
        }

        /// <summary>
        /// ボタン制御処理
        /// </summary>
        /// <param name="buttons"></param>
        /// <param name="ok"></param>
        /// <param name="cancel"></param>
        private void buttonControl(VTStepButtons buttons, string ok, string cancel) {
            using (VTLogManager.getMethodLogger(_log)) {

                // Maps the requested set to enabled states and texts. A hidden button gets its
                // default text back, and a value outside these four cases leaves both buttons as
                // they were.
                switch (buttons) {

                    case VTStepButtons.OK:

                        _okButton.Text = ok;
                        // Only OK can be pressed here; Cancel is disabled and reset to its default
                        // text.
                        _okButton.Enabled = true;

                        _cancelButton.Text = DEFAULT_CANCEL_TEXT;
                        _cancelButton.Enabled = false;
                        break;

                    case VTStepButtons.Cancel:

                        _cancelButton.Text = cancel;
                        // Only Cancel can be pressed here; OK is disabled and reset to its default
                        // text.
                        _cancelButton.Enabled = true;

                        _okButton.Text = DEFAULT_OK_TEXT;
                        _okButton.Enabled = false;
                        break;

                    case VTStepButtons.OKCancel:

                        _okButton.Text = ok;
                        _cancelButton.Text = cancel;
                        // Both buttons are active and show the step's own texts.
                        _okButton.Enabled = true;
                        _cancelButton.Enabled = true;
                        break;

                    case VTStepButtons.NoButtons:
                        // Both buttons are disabled, and both defaults are restored.
                        _okButton.Enabled = false;
                        _cancelButton.Enabled = false;

                        _okButton.Text = DEFAULT_OK_TEXT;
                        _cancelButton.Text = DEFAULT_CANCEL_TEXT;
                        break;
                }
            }
        }

        /// <summary>
        /// 進行状態表示　機種別名表示
        /// </summary>
        /// <param name="e"></param>
        private void updateUIObject(VTProgressEventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {
                // Chooses which header labels and cursors change for the step just reported;
                // DataProgress and FileProgress events never reach here.
                switch (e.nowStep) {
                    case VTStepProgressType.LisenceAgreement: // ライセンス承諾

                        // With machine name "X" the title becomes "<MainFormTitle> (for X)", and
                        // the target name and next version are set.
                        this.Text = String.Format("{0} (for {1})",VTMessageManager.getMessage(VTGUIMessage.MainFormTitle),e.options[MACHINE_NAME_INDEX]);
                        _objectEquipmentValueLabel.Text = e.options[MACHINE_NAME_INDEX];
                        _nextVersionValueLabel.Text = e.options[VERSION_INDEX];

                        break;

                    case VTStepProgressType.ExecuteUpdate: // ソフト更新

                        // The wait cursor covers the update. It is cleared at RebootConnection, at
                        // ExitUpdate and when messageinvoke shows a message.
                        this.Cursor = Cursors.WaitCursor;
                        _messageTextBox.Cursor = Cursors.WaitCursor;
                        break;

                
                    case VTStepProgressType.RebootConnection:// 接続確認（再起動後）

                        this.Cursor = Cursors.Default;
                        _messageTextBox.Cursor = Cursors.Default;

                        _connectedEquipmentValueLabel.Text = e.options[MACHINE_NAME_INDEX];
                        _machineVersionValueLabel.Text = e.options[VERSION_INDEX];

                        break;

                    case VTStepProgressType.ExecuteCheck:// ソフト更新確認

                        _connectedEquipmentValueLabel.Text = e.options[MACHINE_NAME_INDEX];
                        _machineVersionValueLabel.Text = e.options[VERSION_INDEX];
                        break;

                    case VTStepProgressType.ExitUpdate:// 終了処理

                        this.Cursor = Cursors.Default;
                        _messageTextBox.Cursor = Cursors.Default;

                        _connectedEquipmentValueLabel.Text = e.options[MACHINE_NAME_INDEX];
                        _machineVersionValueLabel.Text = e.options[VERSION_INDEX];
                        // Reads the count from the controller, not from the event arguments.
                        _versionupCountValueLabel.Text = _con.updateCount.ToString();
                        break;

                    case VTStepProgressType.USBConnectCheck:// USB再接続確認

                        _connectedEquipmentValueLabel.Text = e.options[MACHINE_NAME_INDEX];
                        _machineVersionValueLabel.Text = e.options[VERSION_INDEX];
                        break;

                    case VTStepProgressType.MachineCheck:// 機種条件確認

                        
                        // In this step options may be null, and the labels then keep their earlier
                        // values.
                        if (e.options != null) {

                            _connectedEquipmentValueLabel.Text = e.options[MACHINE_NAME_INDEX];
                            _machineVersionValueLabel.Text = e.options[VERSION_INDEX];
                        }

                        break;

                    case VTStepProgressType.NonStepUp:// ステップアップがない場合
                        // stepUp has already received e.nowStep, so this test uses the panel's
                        // state after that call; the labels change only if the panel still reports
                        // MachineCheck.
                        if (_stepPanel.nowStep == VTStepProgressType.MachineCheck) {

                            if (e.options != null) {
                                _connectedEquipmentValueLabel.Text = e.options[MACHINE_NAME_INDEX];
                                _machineVersionValueLabel.Text = e.options[VERSION_INDEX];
                            }
                        }
                        break;

                    // These three steps change no labels; the step panel, buttons and message are
                    // still updated in progressUpdate.
                    case VTStepProgressType.DeviceDriverCheck: // デバイスドライバ確認
                        break;

                    case VTStepProgressType.SerialConnectCheck: // シリアル接続確認
                        break;

                    case VTStepProgressType.ACTypeCheck: // AC電源確認
                        break;
                }
            }
        }

        /// <summary>
        /// 進行状態表示処理
        /// </summary>
        /// <param name="e"></param>
        private void progressUpdate(VTProgressEventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {

                // The two progress types move a bar and its percent label only. Any other type
                // counts as a step change and updates the panel, labels, buttons and message.
                switch (e.type) {

                    case VTProgressType.DataProgress:

                        // Maximum is set before Value, because ProgressBar rejects a Value above
                        // its current Maximum; nowDataStep must lie between 0 and maxSize.
                        _transmissionDataProgressBar.Maximum = e.maxSize;
                        _transmissionDataProgressBar.Value = e.nowDataStep;

                        // For 512 of 2048 this gives 0.25, shown as " 25.00%". A 0/0 result is NaN
                        // and is shown as 0.00%.
                        double transmissionPercent = (double)_transmissionDataProgressBar.Value / _transmissionDataProgressBar.Maximum; // 分数を求める
                        if (double.IsNaN(transmissionPercent)) {
                            transmissionPercent = 0.0;
                        }
                        // "{0, 6}" right-aligns the two-decimal text in six characters, so the
                        // label width stays steady in the fixed-width font.
                        _transmissionRateProgressLabel.Text = String.Format("{0, 6}%",(transmissionPercent * 100).ToString("F"));

                        break;

                    case VTProgressType.FileProgress:

                        // The same order applies to the file-count bar: nowFileStep must lie
                        // between 0 and maxCount.
                        _fileCountProgressBar.Maximum = e.maxCount;
                        _fileCountProgressBar.Value = e.nowFileStep;

                        // For 3 of 12 files this gives 0.25, shown as " 25.00%"; a zero maximum
                        // with zero value gives NaN and is shown as 0.00%.
                        double countPercent = (double)_fileCountProgressBar.Value / _fileCountProgressBar.Maximum; // 分数を求める
                        if (double.IsNaN(countPercent)) {
                            countPercent = 0.0;
                        }
                        _fileRateProgressLabel.Text = String.Format("{0, 6}%",(countPercent * 100).ToString("F"));

                        break;

                    default:

                        // Runs before updateUIObject, whose NonStepUp case reads the panel's
                        // current step.
                        _stepPanel.stepUp(e.nowStep); //現状態

                        updateUIObject(e);

                        // ボタンを設定する
                        buttonControl(e.nowButtons, e.okName, e.cancelName);

                        // メッセージを設定
                        if (_messageTextBox.Text != e.nowMessage) {
                            _messageTextBox.Text = e.nowMessage;
                        }

                        // USBコネクト再接続待ち開始で進捗をクリアする
                        if (e.nowStep == VTStepProgressType.USBConnectCheck) {
                            _transmissionRateProgressLabel.Text = String.Format("{0, 6}%", 0.0.ToString("F"));
                            _transmissionDataProgressBar.Value = 0;
                            //リトライ時はファイル数もクリアする。
                            if (_con.isRestart == true) {
                                _fileCountProgressBar.Value = 0;
                                _fileRateProgressLabel.Text = String.Format("{0, 6}%", 0.0.ToString("F"));
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// アプリケーション終了
        /// </summary>
        /// <param name="e"></param>
        private void exitUpdate(object sender, EventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {
                // Removing with a new delegate works because delegates with the same target and
                // method compare equal.
                Application.ThreadException -= new ThreadExceptionEventHandler(applicationThreadExceptionCallBack);
                Application.EnterThreadModal -= new System.EventHandler(enterThreadModal);
                Application.LeaveThreadModal -= new System.EventHandler(leaveThreadModal);

                // The controller is disposed before Close; Close is not cancelled here because
                // exitUpdate runs only after _isEnding is set.
                _con.Dispose();
                this.Close();
            }
        }

        delegate void ProgressUpdateDelegate(VTProgressEventArgs e);
        delegate DialogResult ShowMessageDelegate(VTMessageDialogEventArgs e);

        /// <summary>
        /// メッセージ表示依頼処理（別スレッドからGUIへの制御を行う）
        /// </summary>
        /// <param name="e">メッセージイベント</param>
        public void messageinvoke(VTMessageDialogEventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {
                // Clears any wait cursor left from ExecuteUpdate before the message box appears.
                this.Cursor = Cursors.Default;
                _messageTextBox.Cursor = Cursors.Default;
                // showMessage blocks until the box is closed, then the pressed button goes back to
                // the controller.
                _con.messageResult(showMessage(e));

            }
        }

        /// <summary>
        /// アプリケーション終了処理（別スレッドからGUIへの制御を行う）
        /// </summary>
        /// <param name="e"></param>
        public void applicationExitInvoke(VTExitEventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {

                // Only sets the flag; the next update tick sees it and calls exitUpdate.
                _isEnding = true;
            }
        }
        #endregion

        /// <summary>
        /// OKボタンが押下された時の処理
        /// </summary>
        private void onOKClick(object sender, EventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {

                // Ignores a click that arrives while an earlier click is still inside _con.onClick
                // on this thread.
                if (_isClickExec == false) {
                    _isClickExec = true;
                    // Passes the panel's current step together with true for OK or false for
                    // Cancel.
                    _con.onClick(_stepPanel.nowStep, true);
                    _isClickExec = false;
                }
            }
        }

        /// <summary>
        /// キャンセルボタンが押下された時の処理
        /// </summary>
        private void onCancelClick(object sender, EventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {

                if (_isClickExec == false) {
                    _isClickExec = true;
                    _con.onClick(_stepPanel.nowStep, false);
                    _isClickExec = false;
                }
            }
        }

        /// <summary>
        /// アプリケーションスレッドで例外発生のコールバック
        /// </summary>
        private void applicationThreadExceptionCallBack(object sender, ThreadExceptionEventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {

                // The message is shown directly, without the controller's queue, and then the exit
                // flag is set so the next tick closes the form.
                _log.fatal("applicationThreadException throws.", e.Exception);
                this.messageinvoke(new VTMessageDialogEventArgs(VTGUIMessage.ApplicationExceptionMessage, VTGUIMessage.ApplicationExceptionTitle, false));
                this.applicationExitInvoke(new VTExitEventArgs());
            }
        }

        /// <summary>
        /// 機器抜き取りイベント
        /// </summary>
        private void deviceRemove() {
            using (VTLogManager.getMethodLogger(_log)) {
                // In ExitUpdate, ExecuteUpdate and USBConnectCheck a matching removal is reported
                // at once. In any other step it is reported only when searchTargetDevice finds no
                // target device.
                switch (_stepPanel.nowStep) {

                    case VTStepProgressType.ExitUpdate:
                        _con.deviceEvent(VTEventProcType.DeviceRemove);
                        break;

                    case VTStepProgressType.ExecuteUpdate:
                    case VTStepProgressType.USBConnectCheck:
                        _log.debug("Connect device Remove.");
                        _con.deviceEvent(VTEventProcType.DeviceRemove);
                        break;

                    default: //USBデバイスを抜いた場合はTargetDeviceが無くなるので判定する
                        if (VTDeviceManager.searchTargetDevice() == 0) {
                            _log.debug("Connect device Remove.");
                            _con.deviceEvent(VTEventProcType.DeviceRemove);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// アライバル受信
        /// </summary>
        private void deviceArrival() {
            using (VTLogManager.getMethodLogger(_log)) {
                // Every step, USBConnectCheck included, reports an arrival as DeviceConnect.
                switch (_stepPanel.nowStep) {

                    case VTStepProgressType.USBConnectCheck:
                    default:
                        _log.debug("Device Arrival Connection.");
                        _con.deviceEvent(VTEventProcType.DeviceConnect);
                        break;
                }
            }
        }

        /// <summary>
        /// デバイス検出処理
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m) {
            switch (m.Msg) {
                // Runs while the window handle is created, which is before onLoad creates _con.
                case WM_CREATE:     //生成時
                    VTDeviceManager.initialize(m.HWnd);
                    break;
                case WM_DEVICECHANGE:    /* WM_DEVICECHANGEの時 */
                    // checkTergetDevice filters each arrival or removal by the notice's LParam, so
                    // only matching devices are passed on.
                    if (m.WParam == (IntPtr)DBT_DEVICEREMOVECOMPLETE) {  /* デバイスが削除された時 */
                        if (VTDeviceManager.checkTergetDevice(m.LParam)) {
                            this.deviceRemove();
                        }
                    } else if (m.WParam == (IntPtr)DBT_DEVICEARRIVAL) {  /* デバイスが挿入された時 */
                        if (VTDeviceManager.checkTergetDevice(m.LParam)) {
                            this.deviceArrival();
                        }
                    } else if (m.WParam == (IntPtr)DBT_DEVNODES_CHANGED) {  /* デバイスの構成が変更された時 */
                        // A node change is sent to the controller without any device check.
                        _con.deviceEvent(VTEventProcType.DeviceNodeChanged);
                    }
                    break;
            }
            // Every message, handled above or not, still gets the default processing.
            base.WndProc(ref m);
        }

        /// <summary>
        /// UI更新
        /// </summary>
        private void onUpdateUI(object sender, EventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {

                VTProgressEventArgs progressEventArgs;
                VTMessageDialogEventArgs messageEventArgs;

                // Applies whatever event the controller holds now, so an unchanged event is
                // applied again on each tick.
                progressEventArgs = _con.nowEventArgs;
                if (progressEventArgs != null) {
                    this.progressUpdate(progressEventArgs);
                }

                // A pending exit takes priority, and no queued message is shown on that tick.
                if (_isEnding) {
                    this.exitUpdate(sender, e);
                } else if (!_isDispModal) {
                    // Takes the next queued message only when no modal dialog is open; a null
                    // result means nothing is waiting.
                    messageEventArgs = _con.deQueue;
                    if (messageEventArgs != null) {
                        this.messageinvoke(messageEventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        private void onClosing(object sender, FormClosingEventArgs e) {
            using (VTLogManager.getMethodLogger(_log)) {
                // Cancels every close request, including the system's, until _isEnding is set;
                // exitUpdate is the only path that closes the form.
                e.Cancel = true;
                if (_isEnding) {
                    e.Cancel = false;
                }
            }
        }
    }
}
