/*
 * Builds the main form and checks that its title and label texts come from the message manager. It
 * also checks that the step panel lists the ten steps in order and that stepping up highlights
 * exactly one of them.
 */
using System.Linq;
using System.Windows.Forms;
using Jp.Co.Sony.VersionupTool.CommonUtility;
using Jp.Co.Sony.VersionupTool.GUI;
using Xunit;

namespace Jp.Co.Sony.VersionupTool.Tests
{
    public class VTMainFormTest
    {
        [Fact]
        public void showsMessagesAndSteps()
        {
            using (VTMainForm form = new VTMainForm())
            {
                Assert.Equal(VTMessageManager.getMessage(VTGUIMessage.MainFormTitle), form.Text);
                // Only the form's direct children are read, so every expected text must sit on a
                // top-level control rather than inside a container.
                string[] texts = form.Controls.Cast<Control>().Select(control => control.Text).ToArray();
                Assert.Contains("Version 1.0.0.00", texts);
                foreach (VTGUIMessage label in new[] { VTGUIMessage.ApplicationName, VTGUIMessage.ObjectEquipmentLabel, VTGUIMessage.ConnectedEquipmentLabel,
                    VTGUIMessage.NextVersion, VTGUIMessage.MachineVersion, VTGUIMessage.UpdateMachineCount, VTGUIMessage.NumberOfFileLabel, VTGUIMessage.TransmissionDataLabel })
                {
                    Assert.Contains(VTMessageManager.getMessage(label), texts);
                }

                VTStepPanel panel = form.Controls.OfType<VTStepPanel>().Single();
                Assert.Equal(new[] { "License agreement", "Device connection", "Serial check", "Power check", "Model check",
                    "Update", "Reconnection", "Reboot check", "Version check", "Finish" }, panel.Controls.Cast<Control>().Select(control => control.Text));
                panel.stepUp(VTStepProgressType.ExecuteUpdate);
                // NonStepUp leaves the current step unchanged. After the two calls nowStep is
                // still ExecuteUpdate, and only control index 5, "Update", is bold.
                panel.stepUp(VTStepProgressType.NonStepUp);
                Assert.Equal(VTStepProgressType.ExecuteUpdate, panel.nowStep);
                Assert.Equal(new[] { 5 }, Enumerable.Range(0, 10).Where(i => panel.Controls[i].Font.Bold));
            }
        }
    }
}
