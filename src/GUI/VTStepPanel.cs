/*
 * Shows one label per scenario step and highlights the current one in bold blue. setLabel must run
 * before stepUp, since the labels are created there.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jp.Co.Sony.VersionupTool.CommonUtility;
using Jp.Co.Sony.VersionupTool.LogUtility;

namespace Jp.Co.Sony.VersionupTool.GUI {
    /// <summary>
    /// 処理ステップの一覧を表示するパネル
    /// </summary>
    public class VTStepPanel : Panel {
        private static IVTLogger _log = VTLogManager.getLogger(typeof(VTStepPanel));
        /// <summary>
        /// Sized by NonStepUp's value, so every step declared before it gets a label.
        /// </summary>
        private Label[] _labels = new Label[(int)VTStepProgressType.NonStepUp];

        /// <summary>
        /// 現在のステップ
        /// </summary>
        public VTStepProgressType nowStep { get; private set; }

        /// <summary>
        /// ステップ毎のラベルを作成
        /// </summary>
        public void setLabel() {
            using (VTLogManager.getMethodLogger(_log)) {
                for (int i = 0; i < _labels.Length; i++) {
                    // The resource key is the step name plus "Step", so ExecuteUpdate gives
                    // ExecuteUpdateStep; Enum.Parse throws if no such VTGUIMessage exists.
                    VTGUIMessage name = (VTGUIMessage)Enum.Parse(typeof(VTGUIMessage), (VTStepProgressType)i + "Step");
                    _labels[i] = new Label();
                    _labels[i].AutoSize = true;
                    // Labels stack 20 pixels apart, so the fourth label (index 3) sits at y = 68.
                    _labels[i].Location = new Point(8, 8 + i * 20);
                    _labels[i].Text = VTMessageManager.getMessage(name);
                    Controls.Add(_labels[i]);
                }
                stepUp(VTStepProgressType.LisenceAgreement);
            }
        }

        /// <summary>
        /// 指定のステップを現在のステップにする（NonStepUpは変更なし）
        /// </summary>
        /// <param name="step">ステップ</param>
        public void stepUp(VTStepProgressType step) {
            using (VTLogManager.getMethodLogger(_log)) {
                if (step == VTStepProgressType.NonStepUp) {
                    return;
                }
                // The previous step's label falls back to the panel's font and color; on the first
                // call nowStep still has its default value, LisenceAgreement.
                _labels[(int)nowStep].Font = Font;
                _labels[(int)nowStep].ForeColor = ForeColor;
                _labels[(int)step].Font = new Font(Font, FontStyle.Bold);
                _labels[(int)step].ForeColor = Color.Blue;
                nowStep = step;
            }
        }
    }
}
