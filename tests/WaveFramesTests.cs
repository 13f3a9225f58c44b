using System;
using EvveRix;
using Xunit;

namespace IDTechSDK.Tests
{
    public class WaveFramesTests
    {
        // One 4000 Hz square period at 48 kHz: 12 stereo frames, middle, 5 low/high, middle, 5 high/low.
        static readonly byte[] Square4000 = { 127, 127, 131, 123, 131, 123, 131, 123, 131, 123, 131, 123,
                                              127, 127, 123, 131, 123, 131, 123, 131, 123, 131, 123, 131 };

        [Fact]
        public void CommandAndPowerUpWavesAreSynthesized()
        {
            // 0x1B splits into the qits 3,2,1,0: after 3 lead cycles of 1200 Hz (80 bytes each) and
            // 20 zero bytes (80 qits of 1333 Hz, 144 bytes each) comes qit 3, two periods of 4000 Hz.
            byte[] wave = WaveFrames.synthesizeCommandString("1B", 48000, false, "square");
            // The first 240 + 11520 bytes are the lead cycles and zero qits, so qit 3's first 4000
            // Hz period starts right after them.
            Assert.Equal(240 + 11520 + 48 + 64 + 96 + 144 + 320, wave.Length);
            byte[] first = new byte[24];
            Array.Copy(wave, 240 + 11520, first, 0, 24);
            Assert.Equal(Square4000, first);

            byte[] power = WaveFrames.makePowerWaveBuffer2(48000, 4000, false, "square");
            // 24 bytes per period × 4000 × 5 = 480000 bytes.
            Assert.Equal(24 * 4000 * 5, power.Length);
            // Offset 24 × 7 falls on a period boundary.
            Assert.Equal(Square4000, new ArraySegment<byte>(power, 24 * 7, 24));
        }

        [Fact]
        public void UnipayCommandWaveIsBuilt()
        {
            // 0x1B at 48 kHz: 200 idle bytes, 11 sync bits and 5 idle bits of 200 bytes each, then the frame 1 11011000 0
            // at 10 bytes a bit, 2 spare bytes and 25 stop bits; bit 3 is the first 0: idle pair, then low.
            byte[] wave = WaveFrames.getAudioTrackCommand("1B", 48000, false);
            // Totals: 11 × 200 = 2200 sync bytes, 5 × 200 = 1000 idle bytes, 10 frame bits × 10
            // bytes, and 25 × 200 = 5000 stop bytes.
            Assert.Equal(200 + 2200 + 1000 + 10 * 10 + 2 + 5000, wave.Length);
            Assert.All(new ArraySegment<byte>(wave, 2400, 1000), b => Assert.Equal(0x80, b));
            // Bit 3 starts at 3400 + 30; starting 2 bytes earlier also catches the tail of bit 2.
            Assert.Equal(new byte[] { 0x83, 0x83, 0x80, 0x80, 0x7B, 0x7B }, new ArraySegment<byte>(wave, 3400 + 28, 6));
        }

        [Fact]
        public void ImpossibleFrequencyIsRefused()
        {
            Assert.Throws<ArgumentException>(() => WaveFrames.makePowerWaveBuffer2(48000, 0, false, "square"));
            Assert.Throws<ArgumentException>(() => WaveFrames.synthesizeCommandString("1B", 4000, false, "sine"));
        }
    }
}
