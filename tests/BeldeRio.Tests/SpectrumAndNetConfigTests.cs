/*
 * Checks that FFT_Cal.trans turns a sampled sine into a one-sided amplitude spectrum with the
 * right peak frequency and height, and that NetConfigData keeps its device list sorted by address
 * with deviceNum matching the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BeldeRio.Tests
{
    public class SpectrumAndNetConfigTests
    {
        // 1024 takes the radix-2 path, 1000 Bluestein's; DC and the Nyquist term (-1)^i are not doubled
        [Theory]
        [InlineData(1024, 1024.0, 64.0)]
        [InlineData(1000, 1000.0, 50.0)]
        public void FftFindsTheFrequencyAndAmplitudeOfASine(int n, double rate, double f)
        {
            List<double> x = Enumerable.Range(0, n).Select(i => i / rate).ToList();
            // The signal is 0.5 DC plus a sine of amplitude 3 plus an alternating ±1 term at
            // Nyquist. Since rate equals n, bins are 1 Hz apart, so 64 Hz and 50 Hz fall exactly
            // on bins and no energy leaks into other bins.
            List<double> y = x.Select((t, i) => 0.5 + 3 * Math.Sin(2 * Math.PI * f * t) + (i % 2 == 0 ? 1 : -1)).ToList();
            FFT_Cal.trans(rate, x, y, out List<double> fx, out List<double> fy);
            Assert.Equal(n / 2 + 1, fy.Count);
            // Skip(1) leaves DC out of the peak search. IndexOf still scans from bin 0, which is
            // harmless because DC is 0.5, below the peak of 3.
            int peak = fy.IndexOf(fy.Skip(1).Max());
            Assert.Equal(f, fx[peak], 6);
            Assert.Equal(3.0, fy[peak], 6);
            Assert.Equal(0.5, fy[0], 6);
            Assert.Equal(1.0, fy[n / 2], 6);
            Assert.True(fy.Where((v, k) => k != 0 && k != peak && k != n / 2).All(v => v < 1e-6));
        }

        [Fact]
        public void NetConfigKeepsDevicesInAddressOrder()
        {
            var cfg = new NetConfigData();
            foreach (int a in new[] { 5, 2, 9, 7, 1 })
                NetConfigData.addDevice(new NetConfigData.DeviceID { deviceAddress = a }, cfg);
            Assert.Equal(new[] { 1, 2, 5, 7, 9 }, cfg.deviceID.Select(d => d.deviceAddress));
            Assert.Equal(5, cfg.deviceNum);

            // Once address 5 is deleted, a second delete of it returns false.
            Assert.True(NetConfigData.deleteDevice(5, cfg));
            Assert.False(NetConfigData.deleteDevice(5, cfg));
            Assert.Equal(new[] { 1, 2, 7, 9 }, cfg.deviceID.Select(d => d.deviceAddress));
            Assert.Equal(4, cfg.deviceNum);
        }
    }
}
