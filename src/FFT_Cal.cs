using System;
using System.Collections.Generic;

namespace BeldeRio
{
    /// <summary>
    /// One-sided amplitude spectrum of a sampled signal. Radix-2 FFT when the length is a power of
    /// two, otherwise Bluestein's chirp-z transform on top of it, so any length is O(N log N).
    /// </summary>
    public static class FFT_Cal
    {
        /// <summary>
        /// y sampled at freq Hz. fx[k] = k*freq/N and fy[k] = |X_k|*2/N for k = 0..N/2, except the
        /// DC term fy[0] and, for an even N, the Nyquist term fy[N/2], which are |X_k|/N. x and y
        /// are not changed; fx and fy are new lists.
        /// </summary>
        public static void trans(double freq, List<double> x, List<double> y, out List<double> fx, out List<double> fy)
        {
            int n = y.Count;
            double[] re = y.ToArray();
            double[] im = new double[n];
            fft(re, im);

            fx = new List<double>(n / 2 + 1);
            fy = new List<double>(n / 2 + 1);
            for (int k = 0; k <= n / 2; k++)
            {
                double amp = Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / n;
                fx.Add(k * freq / n);
                fy.Add(k == 0 || 2 * k == n ? amp : amp * 2);
            }
        }

        /// <summary>
        /// In-place forward DFT of any length.
        /// </summary>
        private static void fft(double[] re, double[] im)
        {
            int n = re.Length;
            if (n <= 1)
            {
                return;
            }
            if ((n & (n - 1)) == 0)
            {
                radix2(re, im, false);
                return;
            }

            // Bluestein: X_k = w_k * sum(a_j * b_(k-j)), with w_k = exp(-i*pi*k*k/n),
            // a_j = x_j * w_j and b = conj(w), as a circular convolution of length m >= 2n-1.
            int m = 1;
            while (m < 2 * n - 1)
            {
                m <<= 1;
            }
            double[] wr = new double[n];
            double[] wi = new double[n];
            for (int k = 0; k < n; k++)
            {
                // k*k mod 2n keeps the angle small and exact for large n
                long kk = (long)k * k % (2L * n);
                double ang = -Math.PI * kk / n;
                wr[k] = Math.Cos(ang);
                wi[k] = Math.Sin(ang);
            }
            double[] ar = new double[m];
            double[] ai = new double[m];
            double[] br = new double[m];
            double[] bi = new double[m];
            for (int k = 0; k < n; k++)
            {
                ar[k] = re[k] * wr[k] - im[k] * wi[k];
                ai[k] = re[k] * wi[k] + im[k] * wr[k];
            }
            br[0] = wr[0];
            bi[0] = -wi[0];
            for (int k = 1; k < n; k++)
            {
                br[k] = br[m - k] = wr[k];
                bi[k] = bi[m - k] = -wi[k];
            }
            radix2(ar, ai, false);
            radix2(br, bi, false);
            for (int k = 0; k < m; k++)
            {
                double r = ar[k] * br[k] - ai[k] * bi[k];
                double i = ar[k] * bi[k] + ai[k] * br[k];
                ar[k] = r;
                ai[k] = i;
            }
            radix2(ar, ai, true);
            for (int k = 0; k < n; k++)
            {
                double r = ar[k] / m;
                double i = ai[k] / m;
                re[k] = r * wr[k] - i * wi[k];
                im[k] = r * wi[k] + i * wr[k];
            }
        }

        /// <summary>
        /// In-place iterative radix-2 FFT; the length must be a power of two. The inverse is not
        /// scaled by 1/n.
        /// </summary>
        private static void radix2(double[] re, double[] im, bool inverse)
        {
            int n = re.Length;
            // 位反转重排
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j |= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            // 旋转因子表 exp(-+2*pi*i*k/n), k < n/2
            double[] cs = new double[n / 2];
            double[] sn = new double[n / 2];
            double sign = inverse ? 1 : -1;
            for (int k = 0; k < n / 2; k++)
            {
                cs[k] = Math.Cos(2 * Math.PI * k / n);
                sn[k] = sign * Math.Sin(2 * Math.PI * k / n);
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                int half = len >> 1;
                int step = n / len;
                for (int i = 0; i < n; i += len)
                {
                    for (int k = 0; k < half; k++)
                    {
                        double c = cs[k * step];
                        double s = sn[k * step];
                        int p = i + k;
                        int q = p + half;
                        double tr = re[q] * c - im[q] * s;
                        double ti = re[q] * s + im[q] * c;
                        re[q] = re[p] - tr;
                        im[q] = im[p] - ti;
                        re[p] += tr;
                        im[p] += ti;
                    }
                }
            }
        }
    }
}
