
/*
 * Plain data holder with settable properties only; nothing here checks values, so min may exceed
 * max and used defaults to false.
 */
namespace BeldeRio
{
    public class CH_Select
    {
        public int number { get; set; }
        public string name { get; set; }
        public string sign { get; set; }
        public double coefficient { get; set; }
        public int scale { get; set; }
        public long max { get; set; }
        public long min { get; set; }
        public int size { get; set; }
        public bool used { get; set; }
        public string unit { get; set; }
    }
}
