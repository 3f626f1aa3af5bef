/*
 * Byte codes for events and commands, counting down from 0xFF. The values form groups: 0xFF to
 * 0xF0 cover handshake, NAK, alarms and monitoring changes; 0xEF to 0xDD cover set, get and clear
 * operations; 0xCF to 0xCD and 0xBF to 0xB8 cover branch and customer changes. HandheldEvent and
 * ContainerMaintenance follow as single codes. Because the underlying type is byte, any new value
 * must fit in 0x00 to 0xFF.
 */
namespace PrineVio.NFC.Droid.BO.Enums
{
    public enum AutoEventCode : byte
    {
        Handshake                       = 0xFF,
        NAK                             = 0xFE,
        NAK_CMD                         = 0xFD,
        BatteryWarning                  = 0xFC,
        LidOpenAlarm                    = 0xFB,
        SurveillanceAlarm               = 0xFA,
        MotorAlarm                      = 0xF9,
        /// <summary>
        /// These five codes are named for bits 3 to 7 of an alarm flags value, each one code below
        /// the last.
        /// </summary>
        AlarmFlagsBit3                  = 0xF8,
        AlarmFlagsBit4                  = 0xF7,
        AlarmFlagsBit5                  = 0xF6,
        AlarmFlagsBit6                  = 0xF5,
        AlarmFlagsBit7                  = 0xF4,
        LocationMonitoringStatusChanged = 0xF2,
        AccessPointConnectedStatusChanged=0xF1,
        CommunicationMonitoringTimeout  = 0xF0,
        /// <summary>
        /// The set commands run from 0xEF down to 0xE1 with no gap, one code per setting.
        /// </summary>
        SetSubSystemIdCustomerNumber    = 0xEF,
        SetStandardPinCode              = 0xEE,
        SetOptionalData                 = 0xED,
        SetUnlockingParameters          = 0xEC,
        SetBeeperParameters             = 0xEB,
        SetMotorParameters              = 0xEA,
        SetSystemParametersA            = 0xE9,
        SetSystemParametersB            = 0xE8,
        SetUnlockingKnownMarkers        = 0xE7,
        SetForeignMarkers               = 0xE6,
        SetAuthorizationGroups          = 0xE5,
        SetDateTime                     = 0xE4,
        SetIdentification               = 0xE3,
        SetBatteryCalibration           = 0xE2,
        SetLockMode                     = 0xE1,
        FirmwareUpdate                  = 0xE0,
        GetEvents                       = 0xDF,
        ClearEvents                     = 0xDE,
        ClearAlarms                     = 0xDD,
        BranchChanged                   = 0xCF,
        CustomerStateChanged            = 0xCE,
        EmptyingLeadTimeMonitoring      = 0xCD,
        CustomerTransfering             = 0xBF,
        CustomerUpdating                = 0xBE,
        CustomerRevoking                = 0xBD,
        CustomerEmptying                = 0xBC,
        CustomerRemoving                = 0xBB,
        CustomerReturn                  = 0xBA,
        CustomerTransportMonitoring     = 0xB9,
        CustomerPickupRevoking          = 0xB8,
        HandheldEvent                   = 0xB0,
        ContainerMaintenance            = 0x90
    }
}
