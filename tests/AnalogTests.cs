using System;
using System.Collections.Generic;
using System.Threading;
using MccDaq;
using TalroRix;
using TalroRix.ElmeNo;
using Xunit;

namespace TalroRixBlocks.Tests
{
    public class AnalogTests
    {
        public AnalogTests()
        {
            // AIScan's finalizer stops any background scan on the board, so the blocks of earlier
            // tests are collected before each test.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        static void Inputs(string volts)
        {
            Environment.SetEnvironmentVariable("MCCDAQ_AIN", volts);
        }

        [Fact]
        public void AIReadGivesOneSampleInVoltsAndInCounts()
        {
            Inputs("0,2.5");
            AIRead read = new AIRead { Channel = 1 };
            int dataReady = 0;
            read.DataReady += delegate { dataReady++; };
            read.Run();
            Assert.Equal(2.5, (float)read.Value, 3);
            read.DataFormat = DataFormat.Counts;
            read.Run();
            Assert.Equal(49152, (ushort)read.Value);
            Assert.Equal(2, dataReady);
        }

        [Fact]
        public void AIReadReportsAMissingBoard()
        {
            AIRead read = new AIRead { Board = 3 };
            read.DataReady += delegate { Assert.Fail("DataReady after an error"); };
            TalroRixException error = Assert.Throws<TalroRixException>(() => read.Run());
            Assert.Equal(new ErrorInfo((int)ErrorInfo.ErrorCode.BadBoard).Message, error.Message);
        }

        [Fact]
        public void AIScanInTheForegroundGivesOneRowPerChannel()
        {
            Inputs("1.25,-3.3,4");
            AIScan scan = new AIScan { FirstChannel = 1, LastChannel = 2, CountPerChannel = 3, ScanMode = ScanMode.Foreground };
            int dataReady = 0;
            scan.DataReady += delegate { dataReady++; };
            scan.Run();
            float[,] volts = (float[,])scan.Values;
            Assert.Equal(new[] { 2, 3 }, new[] { volts.GetLength(0), volts.GetLength(1) });
            Assert.Equal(-3.3, volts[0, 2], 3);
            Assert.Equal(4.0, volts[1, 0], 3);

            scan.DataFormat = DataFormat.Counts;
            scan.Run();
            Assert.Equal(new[,] { { 11141, 11141, 11141 }, { 58982, 58982, 58982 } }, (int[,])scan.Values);
            Assert.Equal(2, dataReady);
        }

        [Fact]
        public void AIScanOfOneChannelGivesAnArrayAndItsRate()
        {
            Inputs("0.5");
            AIScan scan = new AIScan { CountPerChannel = 4, ClockRate = 250000, ScanMode = ScanMode.Foreground, DataFormat = DataFormat.Counts };
            int rate = 0;
            scan.RateReady += delegate { rate = scan.ActualRate; };
            scan.Run();
            Assert.Equal(100000, rate);
            Assert.Equal(new[] { 36045, 36045, 36045, 36045 }, (int[])scan.Values);
        }

        [Fact]
        public void AIScanInTheBackgroundGivesDataThenBackgroundReady()
        {
            Inputs("2");
            AIScan scan = new AIScan { CountPerChannel = 20, ClockRate = 500, ScanMode = ScanMode.Background };
            List<string> events = new List<string>();
            ManualResetEvent done = new ManualResetEvent(false);
            scan.DataReady += delegate { events.Add("DataReady"); };
            scan.BackgroundReady += delegate { events.Add("BackgroundReady"); done.Set(); };
            scan.Run();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(new[] { "DataReady", "BackgroundReady" }, events);
            // The last sample is only there once the thread has waited for the scan's end.
            Assert.Equal(2.0, ((float[])scan.Values)[19], 3);
        }

        [Fact]
        public void AIScanContinuouslyDeliversBlocksUntilBreak()
        {
            Inputs("-1,1");
            AIScan scan = new AIScan { LastChannel = 1, CountPerChannel = 5, ClockRate = 2000, ScanMode = ScanMode.BackgroundContinuous };
            List<float> lastSamples = new List<float>();
            ManualResetEvent done = new ManualResetEvent(false);
            // Six blocks go round the buffer, which holds four.
            scan.DataReady += delegate
            {
                float[,] block = (float[,])scan.Values;
                lastSamples.Add(block[1, 4] - block[0, 4]);
                if (lastSamples.Count == 6)
                    scan.Break = true;
            };
            scan.BackgroundReady += delegate { done.Set(); };
            scan.Run();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(6, lastSamples.Count);
            Assert.All(lastSamples, difference => Assert.Equal(2.0, difference, 3));

            short status;
            int count, index;
            new MccBoard().GetStatus(out status, out count, out index, FunctionType.AiFunction);
            Assert.Equal(0, status);
        }

        [Fact]
        public void AITriggerGivesTheReadingThatMetIt()
        {
            Inputs("3");
            AITrigger trigger = new AITrigger { TriggerValue = 2.5m };
            trigger.Run();
            Assert.Equal(3.0, (float)trigger.Value, 3);

            // In counts the threshold is rounded up to a whole count.
            trigger.DataFormat = DataFormat.Counts;
            Assert.Equal(3m, trigger.TriggerValue);
            trigger.Run();
            Assert.Equal(52429, (ushort)trigger.Value);
        }

        [Theory]
        [InlineData(Range.Bip5Volts, 1.0, "1.01", true)]
        [InlineData(Range.Bip5Volts, 1.0, "0.99", false)]
        [InlineData(Range.Uni10Volts, 4.0, "4.02", true)]
        [InlineData(Range.Uni10Volts, 4.0, "3.98", false)]
        public void AITriggerConvertsItsThresholdToCountsOnTheRange(Range range, double threshold, string input, bool met)
        {
            Inputs(input);
            AITrigger trigger = new AITrigger { Range = range, TriggerValue = (decimal)threshold };
            if (met)
            {
                trigger.Run();
                Assert.Equal(double.Parse(input, System.Globalization.CultureInfo.InvariantCulture), (float)trigger.Value, 2);
            }
            else
                Assert.Throws<TalroRixException>(() => trigger.Run());
        }

        [Theory]
        [InlineData(Range.Bip5Volts, DataFormat.EngineeringUnits, 6)]
        [InlineData(Range.Uni10Volts, DataFormat.EngineeringUnits, -1)]
        [InlineData(Range.Bip5Volts, DataFormat.Counts, 70000)]
        public void AITriggerReportsAThresholdOutsideTheRange(Range range, DataFormat format, double threshold)
        {
            Inputs("0");
            AITrigger trigger = new AITrigger { Range = range, DataFormat = format, TriggerValue = (decimal)threshold };
            TalroRixException error = Assert.Throws<TalroRixException>(() => trigger.Run());
            Assert.Equal("TriggerValue is outside the acceptable range", error.Message);
        }
    }
}
