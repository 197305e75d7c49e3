/*
 * Drives VTScenarioIntegratedController end to end, with the test class acting as its main-thread
 * invoker. The scenario advances without the test, so each test polls nowEventArgs or deQueue and
 * then answers with onClick or messageResult. The device is faked by writing and deleting folder
 * A. Dialogs are read by polling deQueue, so messageinvoke does nothing, and application exit is
 * seen only through the _isExit flag.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Jp.Co.Sony.VersionupTool.CommonUtility;
using Jp.Co.Sony.VersionupTool.GUI;
using Jp.Co.Sony.VersionupTool.ScenarioControl;
using Xunit;

namespace Jp.Co.Sony.VersionupTool.Tests
{
    public class VTScenarioIntegratedControllerTest : VTDeviceTestBase, IVTMainThreadInvoker
    {
        /// <summary>
        /// The controller reads its package from here, as the package-error test shows by deleting
        /// SUM.TXT. It is rebuilt at version 1.1 for every test.
        /// </summary>
        private string _package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Package");
        private VTScenarioIntegratedController _con;
        private bool _isExit;
        private VTMessageDialogEventArgs _message;

        public VTScenarioIntegratedControllerTest()
        {
            // Removing the leftover folder keeps files damaged by an earlier test from carrying
            // over.
            if (Directory.Exists(_package))
            {
                Directory.Delete(_package, true);
            }
            VTTestHelper.makePackage(_package, "1.1");
            _con = new VTScenarioIntegratedController(this);
        }

        public override void Dispose()
        {
            // The controller is disposed before the base class restores the working directory.
            _con.Dispose();
            base.Dispose();
        }

        void IVTMainThreadInvoker.messageinvoke(VTMessageDialogEventArgs e)
        {
        }

        void IVTMainThreadInvoker.applicationExitInvoke(VTExitEventArgs e)
        {
            _isExit = true;
        }

        [Fact]
        public void updatesDeviceAndCountsIt()
        {
            VTTestHelper.writeDevice("A", "VT-100", "1.0", "AC");
            _con.executeScenario();
            // The licence step's options carry the package's model and version.
            Assert.Equal(new[] { "VT-100", "1.1" }, waitStep(VTStepProgressType.LisenceAgreement, VTGUIMessage.LisenceAgreementText).options);
            _con.onClick(VTStepProgressType.LisenceAgreement, true);
            waitStep(VTStepProgressType.MachineCheck, VTGUIMessage.StartUpdateText);
            _con.onClick(VTStepProgressType.MachineCheck, true);
            waitStep(VTStepProgressType.USBConnectCheck, VTGUIMessage.USBConnectCheckText);
            // isRestart stays false on the first pass.
            Assert.False(_con.isRestart);

            // REBOOT appears in the device root during the update, after which the copied firmware
            // is compared byte for byte.
            waitFor(() => File.Exists("A/REBOOT"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(_package, "FIRM.BIN")), File.ReadAllBytes("A/UPDATE/FIRM.BIN"));
            string version = File.ReadAllText("A/UPDATE/VERSION.TXT").Split(',')[1];
            // Plugging the device back in with the version it received acts as a successful
            // reboot.
            unplug();
            VTTestHelper.writeDevice("A", "VT-100", version, "AC");

            Assert.Equal(new[] { "VT-100", "1.1" }, waitStep(VTStepProgressType.ExitUpdate, VTGUIMessage.ExitUpdateText).options);
            Assert.Equal(1, _con.updateCount);
            // Declining at the finish step raises the exit question, and Yes ends the application.
            _con.onClick(VTStepProgressType.ExitUpdate, false);
            answer(VTGUIMessage.ExitQuestionMessage, DialogResult.Yes);
            waitFor(() => _isExit);
        }

        [Fact]
        public void failedChecksStartNewPass()
        {
            // A VT-200 on battery fails the power check first and then the model check against the
            // VT-100 package.
            VTTestHelper.writeDevice("A", "VT-200", "1.0", "BATTERY");
            _con.executeScenario();
            waitStep(VTStepProgressType.LisenceAgreement, VTGUIMessage.LisenceAgreementText);
            // Declining the licence asks whether to exit. Answering No leaves the licence step
            // open to accept.
            _con.onClick(VTStepProgressType.LisenceAgreement, false);
            answer(VTGUIMessage.ExitQuestionMessage, DialogResult.No);
            _con.onClick(VTStepProgressType.LisenceAgreement, true);

            waitStep(VTStepProgressType.ACTypeCheck, VTGUIMessage.ACAdapterText);
            VTTestHelper.writeDevice("A", "VT-200", "1.0", "AC");
            _con.onClick(VTStepProgressType.ACTypeCheck, true);
            answer(VTGUIMessage.ModelErrorMessage, DialogResult.OK);
            // After a failed check the scenario waits for the next device, and isRestart turns
            // true.
            waitStep(VTStepProgressType.USBConnectCheck, VTGUIMessage.NextDeviceText);
            Assert.True(_con.isRestart);

            unplug();
            VTTestHelper.writeDevice("A", "VT-100", "1.1", "AC");
            // A device already at 1.1 is reported up to date, with NonStepUp as its step.
            waitStep(VTStepProgressType.NonStepUp, VTGUIMessage.UpToDateText);
            _con.onClick(VTStepProgressType.MachineCheck, true);
            waitStep(VTStepProgressType.USBConnectCheck, VTGUIMessage.NextDeviceText);

            unplug();
            VTTestHelper.writeDevice("A", "VT-100", "1.0", "AC");
            waitStep(VTStepProgressType.MachineCheck, VTGUIMessage.StartUpdateText);
            // Removing the device before confirming makes the update fail. The scenario then waits
            // for another device instead of exiting.
            Directory.Delete("A", true);
            _con.onClick(VTStepProgressType.MachineCheck, true);
            answer(VTGUIMessage.UpdateErrorMessage, DialogResult.OK);
            waitStep(VTStepProgressType.USBConnectCheck, VTGUIMessage.NextDeviceText);
            Assert.False(_isExit);
            _con.onClick(VTStepProgressType.USBConnectCheck, false);
            answer(VTGUIMessage.ExitQuestionMessage, DialogResult.Yes);
            waitFor(() => _isExit);
        }

        [Fact]
        public void packageErrorShowsMessageThenExits()
        {
            File.Delete(Path.Combine(_package, "SUM.TXT"));
            _con.executeScenario();
            waitFor(() => (_message = _con.deQueue) != null);
            Assert.Equal(VTMessageManager.getMessage(VTGUIMessage.PackageErrorMessage), _message.message);
            // The pause shows that exit waits until the dialog is answered.
            Thread.Sleep(300);
            Assert.False(_isExit);
            _con.messageResult(DialogResult.OK);
            waitFor(() => _isExit);
        }

        /// <summary>
        /// 指定のステップとメッセージの進行状態イベントまで読み進める
        /// </summary>
        private VTProgressEventArgs waitStep(VTStepProgressType step, VTGUIMessage message)
        {
            VTProgressEventArgs e = null;
            // Both step and message text must match because one step can carry several messages,
            // as USBConnectCheck does with USBConnectCheckText and NextDeviceText.
            waitFor(() => (e = _con.nowEventArgs) != null && e.nowStep == step && e.nowMessage == VTMessageManager.getMessage(message));
            return e;
        }

        /// <summary>
        /// 次のメッセージダイアログを確かめて答える
        /// </summary>
        private void answer(VTGUIMessage message, DialogResult result)
        {
            // The dialog lands in _message through the polled condition before its text is
            // checked.
            waitFor(() => (_message = _con.deQueue) != null);
            Assert.Equal(VTMessageManager.getMessage(message), _message.message);
            _con.messageResult(result);
        }

        /// <summary>
        /// デバイスを外し、シナリオのポーリングが気付くまで待つ
        /// </summary>
        private static void unplug()
        {
            Directory.Delete("A", true);
            // The pause gives the scenario's device polling time to see the removal before the
            // same root is written again.
            Thread.Sleep(1200);
        }

        private static void waitFor(Func<bool> condition)
        {
            // Checks the condition every 20 ms and fails with "timed out" after 20 seconds.
            // Conditions may assign fields as a side effect, which waitStep and answer rely on.
            DateTime limit = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < limit, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
