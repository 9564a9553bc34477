/*
 * Groups integer X, Y and T values for a left and a right side with a DeviceConfigData
 * sensitivity-switch type, two mode values, a behavior value and a switch button name. As a struct
 * it is copied on assignment.
 */
namespace MeldaRa
{
    public struct SensitivityStruct
    {
        public int left_X1;
        public int left_Y1;
        public int left_X2;
        public int left_Y2;

        public int right_X1;
        public int right_Y1;
        public int right_X2;
        public int right_Y2;

        public int left_T1;
        public int right_T1;
        public int left_T2;
        public int right_T2;

        public DeviceConfigData.SENS_SW_TYPE sensitivitySwitchType;
        public DeviceConfigData.SENS_SW_MODE sensitivitySwitchStick;
        public DeviceConfigData.SENS_SW_MODE sensitivitySwitchTrigger;
        public DeviceConfigData.SENS_SW_BEHABIOR sensitivitySwitchBehavior;
        public string switchButton;
    }
}
