namespace BeldeRio
{
    /// <summary>
    /// The device type stored as an int in the project (curConfigData.deviceType); same order as
    /// MachineTypeOpt.
    /// </summary>
    public static class SERVO_TYPE
    {
        public const int SERVO = 0;     //伺服驱动器
        public const int INVERTER = 1;  //变频器
    }

    /// <summary>
    /// The device type as an enum; compared with deviceType through an int cast.
    /// </summary>
    public enum SelectDevice
    {
        ServoAmpDevice = 0,     //伺服驱动器
        InvertDevice = 1        //变频器
    }
}
