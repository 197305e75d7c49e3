/*
 * Defines the progress notice the scenario sends to the form: one argument class covers three
 * kinds of notice, told apart by type. StepProgress uses the step, buttons, button names, message
 * and options. FileProgress uses maxCount and nowFileStep, and DataProgress uses maxSize and
 * nowDataStep.
 */
using System;

namespace Jp.Co.Sony.VersionupTool.GUI {
    /// <summary>
    /// プログレスバー更新イベントのデリゲート
    /// </summary>
    public delegate void VTProgressUpdate(object sender, VTProgressEventArgs e);

    /// <summary>
    /// 処理概要種別（ステップパネルの並び順）
    /// </summary>
    public enum VTStepProgressType {
        /// <summary>
        /// Member order is the label order in VTStepPanel, which casts each value to an index;
        /// NonStepUp must stay last, because its value is the label count.
        /// </summary>
        LisenceAgreement,
        DeviceDriverCheck,
        SerialConnectCheck,
        ACTypeCheck,
        MachineCheck,
        ExecuteUpdate,
        USBConnectCheck,
        RebootConnection,
        ExecuteCheck,
        ExitUpdate,
        /// <summary>
        /// ステップアップなし
        /// </summary>
        NonStepUp
    }

    /// <summary>
    /// 進行状態の種別
    /// </summary>
    public enum VTProgressType {
        StepProgress,
        FileProgress,
        DataProgress
    }

    /// <summary>
    /// 表示するボタン
    /// </summary>
    public enum VTStepButtons {
        NoButtons,
        OK,
        Cancel,
        OKCancel
    }

    /// <summary>
    /// 進行状態イベント
    /// </summary>
    public class VTProgressEventArgs : EventArgs {
        public VTProgressType type { get; set; }
        public VTStepProgressType nowStep { get; set; }
        public VTStepButtons nowButtons { get; set; }
        public string okName { get; set; }
        public string cancelName { get; set; }
        public string nowMessage { get; set; }
        /// <summary>
        /// [0] 機種、[1] バージョン
        /// </summary>
        public string[] options { get; set; }
        public int maxCount { get; set; }
        public int nowFileStep { get; set; }
        public int maxSize { get; set; }
        public int nowDataStep { get; set; }
    }
}
