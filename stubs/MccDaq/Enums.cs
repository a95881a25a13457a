// Stand-in for the MccDaq device library's enums: only the members the blocks use, with values of
// this stand-in's own.
using System;

namespace MccDaq
{
    /// <summary>The A/D ranges of the simulated board; cbw32.c uses the same codes.</summary>
    public enum Range { Bip5Volts = 0, Bip10Volts = 1, Uni5Volts = 2, Uni10Volts = 3 }

    /// <summary>
    /// Scan options. Bits 32, 64 and 65536 are the IO modes that IOMode casts in, and
    /// BackgroundContinuous (3) is Background | Continuous.
    /// </summary>
    [Flags]
    public enum ScanOptions
    {
        Default = 0,
        Background = 1,
        Continuous = 2,
        ExtClock = 4,
        ConvertData = 8,
        ExtTrigger = 128,
        BurstMode = 256,
        NoCalibrateData = 512,
    }

    public enum TriggerType { TrigAbove = 0, TrigBelow = 1 }

    public enum SoftwareTriggerType { TrigAbove = 0, TrigBelow = 1 }

    public enum OptionState { Disabled = 0, Enabled = 1 }

    public enum FunctionType { AiFunction }

    public enum ErrorReporting { DontPrint }

    public enum ErrorHandling { DontStop }

    /// <summary>
    /// The aux port lies below the 24-bit devices' ports, which take four consecutive values each.
    /// </summary>
    public enum DigitalPortType
    {
        AuxPort = 1, FirstPortA = 10, FirstPortB = 11, FirstPortCL = 12, FirstPortCH = 13,
        SecondPortA = 14, SecondPortB = 15, SecondPortCL = 16, SecondPortCH = 17
    }

    public enum PrimaryDigitalPortType { AuxPort = 1, FirstPortA = 10, FirstPortB = 11, FirstPortCL = 12, FirstPortCH = 13 }

    public enum DigitalLogicState { Low = 0, High = 1 }

    public enum DigitalPortDirection { DigitalIn, DigitalOut }
}
