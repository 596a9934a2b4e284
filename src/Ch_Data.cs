namespace BeldeRio.Communication
{
    /// <summary>
    /// One oscilloscope sample: x is the time in ms from the start of the capture, ch1..ch4 the
    /// channel values already multiplied by their coefficients (0 for a channel not in use).
    /// </summary>
    public class Ch_Data
    {
        public double x;
        public double ch1;
        public double ch2;
        public double ch3;
        public double ch4;
    }
}
