namespace BeldeRio.Comnunication
{
    /// <summary>
    /// One queued write: a 16-bit value for the register at addr.
    /// </summary>
    class sendCmd
    {
        public ushort addr { get; set; }
        public ushort value { get; set; }
    }
}
