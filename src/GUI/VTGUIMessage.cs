/*
 * Names the texts shown on screen. Each member's name is its key in the VTMessages resources, so
 * renaming a member without renaming its key makes the lookup return null.
 */
namespace Jp.Co.Sony.VersionupTool.GUI {
    /// <summary>
    /// 画面に表示するメッセージの種別（リソースのキー）
    /// </summary>
    public enum VTGUIMessage {
        MainFormTitle,
        ApplicationName,
        AppVersionLabel,
        ObjectEquipmentLabel,
        ConnectedEquipmentLabel,
        NextVersion,
        MachineVersion,
        UpdateMachineCount,
        NumberOfFileLabel,
        TransmissionDataLabel,
        ApplicationExceptionMessage,
        ApplicationExceptionTitle,
        // ステップ名
        LisenceAgreementStep,
        /// <summary>
        /// The ...Step members are found by VTStepPanel as a VTStepProgressType name plus "Step",
        /// so every step needs a matching member here.
        /// </summary>
        DeviceDriverCheckStep,
        SerialConnectCheckStep,
        ACTypeCheckStep,
        MachineCheckStep,
        ExecuteUpdateStep,
        USBConnectCheckStep,
        RebootConnectionStep,
        ExecuteCheckStep,
        ExitUpdateStep,
        // ステップの説明
        LisenceAgreementText,
        DeviceDriverCheckText,
        SerialConnectCheckText,
        ACTypeCheckText,
        ACAdapterText,
        MachineCheckText,
        StartUpdateText,
        UpToDateText,
        ExecuteUpdateText,
        USBConnectCheckText,
        NextDeviceText,
        RebootConnectionText,
        ExecuteCheckText,
        ExitUpdateText,
        // ボタン名
        OKButton,
        /// <summary>
        /// ExitButton supplies the caption of the cancel button on every step.
        /// </summary>
        ExitButton,
        // ダイアログ
        ExitQuestionMessage,
        ExitQuestionTitle,
        ErrorTitle,
        PackageErrorMessage,
        DeviceReadErrorMessage,
        ModelErrorMessage,
        UpdateErrorMessage,
        VersionCheckErrorMessage
    }
}
