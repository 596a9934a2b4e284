namespace BeldeRio.Comnunication
{
    /// <summary>
    /// Decodes a parameter value from its registers. Each register is high byte first; a
    /// 2-register value is low word first, e.g. 56 78 12 34 gives 0x12345678.
    /// </summary>
    public class ValueConversion
    {
        private bool signed;
        private int width;

        /// <summary>
        /// min &lt; 0 selects a signed value; width is the number of 16-bit registers (1 or 2).
        /// </summary>
        public static ValueConversion get(long min, int width)
        {
            return new ValueConversion() { signed = min < 0, width = width };
        }

        public long convert(byte[] buffer)
        {
            uint lo = (uint)((buffer[0] << 8) | buffer[1]);
            if (width == 2)
            {
                uint val = ((uint)((buffer[2] << 8) | buffer[3]) << 16) | lo;
                return signed ? (long)(int)val : (long)val;
            }
            return signed ? (long)(short)lo : (long)lo;
        }
    }
}
