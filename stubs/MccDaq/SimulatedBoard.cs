// Stand-in for a data-acquisition board: the state of the one simulated board (board 0) that
// every MccBoard of the process shares. Its analog inputs are the volts in the environment
// variable MCCDAQ_AIN (comma-separated, channel 0 first; a channel not given reads 0 V).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace MccDaq
{
    internal class SimulatedBoard
    {
        internal const string Name = "Simulated DAQ board";
        internal const int Channels = 8;
        /// <summary>The fastest the A/D runs, in samples per second over all channels.</summary>
        internal const int MaxSampleRate = 100000;

        private static readonly SimulatedBoard board0 = new SimulatedBoard();

        /// <summary>The board with this number, or null where there is none.</summary>
        internal static SimulatedBoard Find(int boardNum)
        {
            return boardNum == 0 ? board0 : null;
        }

        /// <summary>The memory buffers of MccService.WinBufAlloc, by handle.</summary>
        internal static readonly Dictionary<int, ushort[]> Buffers = new Dictionary<int, ushort[]>();

        internal AnalogScan Scan;

        /// <summary>The aux port (bit-configurable), then each 24-bit device's ports A, B, CL, CH.</summary>
        internal readonly DioDevice[] Dio =
        {
            new DioDevice(DigitalPortType.AuxPort, 8), new DioDevice(DigitalPortType.FirstPortA, 8),
            new DioDevice(DigitalPortType.FirstPortB, 8), new DioDevice(DigitalPortType.FirstPortCL, 4),
            new DioDevice(DigitalPortType.FirstPortCH, 4), new DioDevice(DigitalPortType.SecondPortA, 8),
            new DioDevice(DigitalPortType.SecondPortB, 8), new DioDevice(DigitalPortType.SecondPortCL, 4),
            new DioDevice(DigitalPortType.SecondPortCH, 4)
        };

        internal int IndexOf(int portType)
        {
            return Array.FindIndex(Dio, d => (int)d.Type == portType);
        }

        internal static bool RangeLimits(Range range, out double low, out double span)
        {
            switch (range)
            {
                case Range.Bip5Volts: low = -5; span = 10; return true;
                case Range.Bip10Volts: low = -10; span = 20; return true;
                case Range.Uni5Volts: low = 0; span = 5; return true;
                case Range.Uni10Volts: low = 0; span = 10; return true;
            }
            low = span = 0;
            return false;
        }

        /// <summary>The volts on every channel now, read from MCCDAQ_AIN.</summary>
        internal static double[] InputVolts()
        {
            double[] volts = new double[Channels];
            string[] given = (Environment.GetEnvironmentVariable("MCCDAQ_AIN") ?? "").Split(',');
            for (int i = 0; i < Channels && i < given.Length; i++)
                double.TryParse(given[i], NumberStyles.Float, CultureInfo.InvariantCulture, out volts[i]);
            return volts;
        }

        /// <summary>The 16-bit count of a voltage on a range, clipped at its ends.</summary>
        internal static ushort ToCounts(double volts, double low, double span)
        {
            return (ushort)Math.Max(0, Math.Min(65535, Math.Round((volts - low) / span * 65536)));
        }
    }

    /// <summary>A scan running into a buffer at its rate, written as time goes on.</summary>
    internal class AnalogScan
    {
        internal int MemHandle, LowChan, ChanCount, Total, Written;
        internal double Low, Span, SamplesPerSecond;
        internal bool Continuous, Running;
        internal readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>Writes the samples due by now at the scan's rate.</summary>
        internal void Advance()
        {
            if (Running)
                WriteUpTo((long)(Clock.Elapsed.TotalSeconds * SamplesPerSecond));
        }

        /// <summary>
        /// Writes samples up to the count due into the buffer, round it when continuous; a single
        /// scan stops once its total is written.
        /// </summary>
        internal void WriteUpTo(long due)
        {
            if (!Continuous && due >= Total)
            {
                due = Total;
                Running = false;
            }
            // Polls between samples find nothing new: the inputs are read only when samples are due.
            if (due <= Written)
                return;
            double[] volts = SimulatedBoard.InputVolts();
            lock (SimulatedBoard.Buffers)
            {
                ushort[] buffer;
                if (SimulatedBoard.Buffers.TryGetValue(MemHandle, out buffer))
                    for (long i = Math.Max(Written, due - Total); i < due; i++)
                        buffer[i % Total] = SimulatedBoard.ToCounts(volts[LowChan + (int)(i % ChanCount)], Low, Span);
            }
            Written = (int)due;
        }
    }

    internal class DioDevice
    {
        internal readonly DigitalPortType Type;
        internal readonly int Bits;
        /// <summary>The last value written on the lines, and the lines that are outputs.</summary>
        internal int Value, OutMask;

        internal DioDevice(DigitalPortType type, int bits)
        {
            Type = type;
            Bits = bits;
        }

        /// <summary>The 24-bit device the port is on, from 0; -1 for the aux port.</summary>
        internal int Device
        {
            get { return Type == DigitalPortType.AuxPort ? -1 : ((int)Type - (int)DigitalPortType.FirstPortA) / 4; }
        }

        internal int Full
        {
            get { return (1 << Bits) - 1; }
        }

        /// <summary>1 where the lines are outputs, 2 where they are inputs, 3 where mixed.</summary>
        internal int Config
        {
            get { return (OutMask != 0 ? 1 : 0) | (OutMask != Full ? 2 : 0); }
        }
    }
}
