// Stand-in for the MccDaq device library's board class, driving the simulated board of
// SimulatedBoard.cs. Any board number but 0 returns BadBoard from every call.
using System;
using Code = MccDaq.ErrorInfo.ErrorCode;

namespace MccDaq
{
    public class MccBoard
    {
        private readonly SimulatedBoard sim;

        public MccBoard() : this(0) { }

        public MccBoard(int boardNum)
        {
            BoardNum = boardNum;
            sim = SimulatedBoard.Find(boardNum);
            BoardConfig = new BoardConfig(sim);
            DioConfig = new DioConfig(sim);
        }

        public int BoardNum { get; private set; }
        public BoardConfig BoardConfig { get; private set; }
        public DioConfig DioConfig { get; private set; }

        private static ErrorInfo Result(Code code)
        {
            return new ErrorInfo(code);
        }

        private Code CheckAnalog(int lowChan, int highChan, Range range, out double low, out double span)
        {
            low = span = 0;
            if (sim == null)
                return Code.BadBoard;
            if (lowChan < 0 || lowChan > highChan || highChan >= SimulatedBoard.Channels)
                return Code.BadAdChan;
            return SimulatedBoard.RangeLimits(range, out low, out span) ? Code.NoErrors : Code.BadRange;
        }

        public ErrorInfo AIn(int chan, Range range, out ushort dataValue)
        {
            double low, span;
            dataValue = 0;
            Code code = CheckAnalog(chan, chan, range, out low, out span);
            if (code == Code.NoErrors)
                dataValue = SimulatedBoard.ToCounts(SimulatedBoard.InputVolts()[chan], low, span);
            return Result(code);
        }

        public ErrorInfo ToEngUnits(Range range, ushort dataVal, out float engUnits)
        {
            double low, span;
            engUnits = 0;
            Code code = CheckAnalog(0, 0, range, out low, out span);
            if (code == Code.NoErrors)
                engUnits = (float)(low + dataVal * span / 65536);
            return Result(code);
        }

        /// <summary>
        /// Samples channels lowChan..highChan in turn into the buffer. The rate asked per channel
        /// is lowered to what the A/D can run. In the foreground the call returns when done; with
        /// Background the scan runs at its rate, and with Continuous goes round the buffer until
        /// StopBackground. An external trigger comes at once.
        /// </summary>
        public ErrorInfo AInScan(int lowChan, int highChan, int numPoints, ref int rate, Range range, int memHandle, ScanOptions options)
        {
            double low, span;
            ushort[] buffer;
            Code code = CheckAnalog(lowChan, highChan, range, out low, out span);
            if (code != Code.NoErrors)
                return Result(code);
            lock (SimulatedBoard.Buffers)
                if (!SimulatedBoard.Buffers.TryGetValue(memHandle, out buffer))
                    return Result(Code.BadMemHandle);
            if (numPoints <= 0 || numPoints > buffer.Length)
                return Result(Code.BadCount);
            if (rate <= 0)
                return Result(Code.BadRate);

            int chanCount = highChan - lowChan + 1;
            rate = Math.Min(rate, SimulatedBoard.MaxSampleRate / chanCount);
            bool background = (options & ScanOptions.Background) != 0;
            AnalogScan scan = new AnalogScan
            {
                MemHandle = memHandle, LowChan = lowChan, ChanCount = chanCount, Total = numPoints,
                Low = low, Span = span, SamplesPerSecond = (double)rate * chanCount,
                Continuous = background && (options & ScanOptions.Continuous) != 0, Running = true
            };
            lock (sim)
            {
                sim.Scan = scan;
                if (!background)
                    scan.WriteUpTo(numPoints);
            }
            return Result(Code.NoErrors);
        }

        public ErrorInfo SetTrigger(TriggerType trigType, short lowThreshold, short highThreshold)
        {
            return Result(sim == null ? Code.BadBoard : Code.NoErrors);
        }

        /// <summary>Status 1 while a background scan runs; the count of samples taken and the index of the last.</summary>
        public ErrorInfo GetStatus(out short status, out int curCount, out int curIndex, FunctionType functionType)
        {
            status = 0;
            curCount = 0;
            curIndex = -1;
            if (sim == null)
                return Result(Code.BadBoard);
            lock (sim)
            {
                AnalogScan scan = sim.Scan;
                if (scan != null)
                {
                    scan.Advance();
                    status = (short)(scan.Running ? 1 : 0);
                    curCount = scan.Written;
                    curIndex = (curCount - 1) % scan.Total;
                }
            }
            return Result(Code.NoErrors);
        }

        public ErrorInfo StopBackground(FunctionType functionType)
        {
            if (sim == null)
                return Result(Code.BadBoard);
            lock (sim)
            {
                if (sim.Scan != null)
                {
                    sim.Scan.Advance();
                    sim.Scan.Running = false;
                }
            }
            return Result(Code.NoErrors);
        }

        // This ideal board's data needs no calibration and carries no channel tags.
        public ErrorInfo ACalibrateData(int numPoints, Range range, ref ushort dataArray)
        {
            return Result(sim == null ? Code.BadBoard : Code.NoErrors);
        }

        public ErrorInfo AConvertData(int numPoints, ref ushort adData, out ushort chanTags)
        {
            chanTags = 0;
            return Result(sim == null ? Code.BadBoard : Code.NoErrors);
        }

        /// <summary>
        /// Returns the channel's reading once it is above (or below) trigValue. The inputs hold
        /// steady, so a reading that doesn't meet the condition never will, and that is an error.
        /// </summary>
        public ErrorInfo ATrig(int chan, SoftwareTriggerType trigType, ushort trigValue, Range range, out ushort dataValue)
        {
            ErrorInfo result = AIn(chan, range, out dataValue);
            if (result.Value != Code.NoErrors)
                return result;
            bool met = trigType == SoftwareTriggerType.TrigAbove ? dataValue > trigValue : dataValue < trigValue;
            return Result(met ? Code.NoErrors : Code.TrigNeverMet);
        }

        private Code FindPort(int portType, out DioDevice dev)
        {
            dev = null;
            if (sim == null)
                return Code.BadBoard;
            int i = sim.IndexOf(portType);
            if (i < 0)
                return Code.BadPortNum;
            dev = sim.Dio[i];
            return Code.NoErrors;
        }

        /// <summary>
        /// A bit number counts on from the port given across the 24-bit devices' ports; the aux
        /// port holds its own bits only.
        /// </summary>
        private Code FindBit(PrimaryDigitalPortType portType, ref int bitNum, out DioDevice dev)
        {
            Code code = FindPort((int)portType, out dev);
            if (code != Code.NoErrors)
                return code;
            int i = sim.IndexOf((int)portType);
            while (bitNum >= dev.Bits && dev.Type != DigitalPortType.AuxPort && i + 1 < sim.Dio.Length)
            {
                bitNum -= dev.Bits;
                dev = sim.Dio[++i];
            }
            return bitNum < 0 || bitNum >= dev.Bits ? Code.BadBitNumber : Code.NoErrors;
        }

        /// <summary>Setting a port's direction clears the outputs of the other ports on its 24-bit device.</summary>
        public ErrorInfo DConfigPort(DigitalPortType portType, DigitalPortDirection direction)
        {
            DioDevice dev;
            Code code = FindPort((int)portType, out dev);
            if (code != Code.NoErrors)
                return Result(code);
            dev.OutMask = direction == DigitalPortDirection.DigitalOut ? dev.Full : 0;
            foreach (DioDevice other in sim.Dio)
                if (other != dev && other.Device >= 0 && other.Device == dev.Device && other.OutMask != 0)
                    other.Value = 0;
            return Result(code);
        }

        /// <summary>Only the aux port is bit-configurable.</summary>
        public ErrorInfo DConfigBit(DigitalPortType portType, int bitNum, DigitalPortDirection direction)
        {
            DioDevice dev;
            Code code = FindPort((int)portType, out dev);
            if (code != Code.NoErrors)
                return Result(code);
            if (portType != DigitalPortType.AuxPort)
                return Result(Code.BadPortNum);
            if (bitNum < 0 || bitNum >= dev.Bits)
                return Result(Code.BadBitNumber);
            if (direction == DigitalPortDirection.DigitalOut)
                dev.OutMask |= 1 << bitNum;
            else
                dev.OutMask &= ~(1 << bitNum);
            return Result(Code.NoErrors);
        }

        public ErrorInfo DBitIn(PrimaryDigitalPortType portType, int bitNum, out DigitalLogicState bitValue)
        {
            DioDevice dev;
            bitValue = DigitalLogicState.Low;
            Code code = FindBit(portType, ref bitNum, out dev);
            if (code == Code.NoErrors)
                bitValue = (DigitalLogicState)((dev.Value >> bitNum) & 1);
            return Result(code);
        }

        public ErrorInfo DBitOut(PrimaryDigitalPortType portType, int bitNum, DigitalLogicState bitValue)
        {
            DioDevice dev;
            Code code = FindBit(portType, ref bitNum, out dev);
            if (code == Code.NoErrors)
                dev.Value = bitValue == DigitalLogicState.High ? dev.Value | 1 << bitNum : dev.Value & ~(1 << bitNum);
            return Result(code);
        }

        public ErrorInfo DIn(DigitalPortType portType, out ushort dataValue)
        {
            DioDevice dev;
            Code code = FindPort((int)portType, out dev);
            dataValue = (ushort)(dev == null ? 0 : dev.Value);
            return Result(code);
        }

        public ErrorInfo DOut(DigitalPortType portType, ushort dataValue)
        {
            DioDevice dev;
            Code code = FindPort((int)portType, out dev);
            if (code == Code.NoErrors && dataValue > dev.Full)
                code = Code.BadDigitalValue;
            if (code == Code.NoErrors)
                dev.Value = dataValue;
            return Result(code);
        }
    }

    public class BoardConfig
    {
        private readonly SimulatedBoard sim;

        internal BoardConfig(SimulatedBoard sim)
        {
            this.sim = sim;
        }

        public ErrorInfo GetDiNumDevs(out int numDevs)
        {
            numDevs = sim == null ? 0 : sim.Dio.Length;
            return new ErrorInfo(sim == null ? Code.BadBoard : Code.NoErrors);
        }

        /// <summary>The board has programmable gain and no one range, so this lies outside Range.</summary>
        public ErrorInfo GetRange(out Range range)
        {
            range = (Range)(-1);
            return new ErrorInfo(sim == null ? Code.BadBoard : Code.NoErrors);
        }
    }

    /// <summary>The digital devices by number: 0 the aux port, then each 24-bit device's A, B, CL and CH.</summary>
    public class DioConfig
    {
        private readonly SimulatedBoard sim;

        internal DioConfig(SimulatedBoard sim)
        {
            this.sim = sim;
        }

        private ErrorInfo Get(int devNum, out int value, Func<DioDevice, int> read)
        {
            value = 0;
            if (sim == null)
                return new ErrorInfo(Code.BadBoard);
            if (devNum < 0 || devNum >= sim.Dio.Length)
                return new ErrorInfo(Code.BadPortNum);
            value = read(sim.Dio[devNum]);
            return new ErrorInfo(Code.NoErrors);
        }

        public ErrorInfo GetDevType(int devNum, out int devType)
        {
            return Get(devNum, out devType, d => (int)d.Type);
        }

        public ErrorInfo GetConfig(int devNum, out int configVal)
        {
            return Get(devNum, out configVal, d => d.Config);
        }

        /// <summary>Either half of a port C gives the whole port C byte, CL its low nibble.</summary>
        public ErrorInfo GetCurVal(int devNum, out int curVal)
        {
            return Get(devNum, out curVal, d =>
            {
                int portCL = (int)DigitalPortType.FirstPortCL + 4 * d.Device;
                return (int)d.Type == portCL || (int)d.Type == portCL + 1
                    ? sim.Dio[sim.IndexOf(portCL)].Value | sim.Dio[sim.IndexOf(portCL + 1)].Value << 4 : d.Value;
            });
        }

        public ErrorInfo GetDInMask(int devNum, out int mask)
        {
            return Get(devNum, out mask, d => d.Full & ~d.OutMask);
        }

        public ErrorInfo GetDOutMask(int devNum, out int mask)
        {
            return Get(devNum, out mask, d => d.OutMask);
        }
    }
}
