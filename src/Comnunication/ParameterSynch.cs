/*
 * Defines parameter-exchange function kinds and the read or write direction passed to
 * synchronization.
 */
using BeldeRio;
namespace BeldeRio.Comnunication
{
    enum SMPFunction
    {
        CONFIG,			//配置参数.
        RUN,				//运行参数.
        GET_DATA			//获取数据.
    }
}

namespace BeldeRio
{
    public enum ParaOpt
    {
        READ,
        WRITE
    }
}
