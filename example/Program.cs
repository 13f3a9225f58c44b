using System;
using System.Linq;
using EvveRix;

namespace IDTechSDK.Example
{
    // The host application's part: it starts the stand-ins, sets the device, registers the
    // callback and runs each job through the SDK's engines, printing what they computed.
    class Program
    {
        static int Main(string[] args)
        {
            Job1_AudioJackWaves();
            return 0;
        }

        static void Job1_AudioJackWaves()
        {
            string command = "0252000103";
            byte[] wave = WaveFrames.synthesizeCommandString(command, 48000, false, "square");
            byte[] power = WaveFrames.makePowerWaveBuffer2(48000, 4000, false, "sine");
            Console.WriteLine("Job 1: command " + command + " -> " + wave.Length + " PCM bytes, starts " +
                              BitConverter.ToString(wave.Take(12).ToArray()));
            Console.WriteLine("Job 1: power-up wave -> " + power.Length + " PCM bytes, first period " +
                              BitConverter.ToString(power.Take(24).ToArray()));
        }
    }
}
