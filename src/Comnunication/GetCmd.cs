namespace BeldeRio.Comnunication
{
    /// <summary>
    /// One queued read: size registers from addr. Modbus.cmdManage builds and joins these.
    /// </summary>
    class GetCmd
    {
        public int addr { get; set; }
        public int size { get; set; }
    }
}
