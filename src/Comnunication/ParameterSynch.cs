using BeldeRio;
namespace BeldeRio.Comnunication
{
    /// <summary>
    /// Parameter groups handled by the communication layer.
    /// </summary>
    enum SMPFucotion
    {
        CONFIG,			//配置参数.
        RUN,				//运行参数.
        GET_DATA			//获取数据.
    }
}

namespace BeldeRio
{
    /// <summary>
    /// The order matters: the device type is stored as an int and compared with these values.
    /// </summary>
    public enum MachineTypeOpt
    {
        SERVO,
        INVERTER
    }

    public enum ParaOpt
    {
        READ,
        WRITE
    }
}
