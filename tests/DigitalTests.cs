using MccDaq;
using TalroRix;
using TalroRix.ElmeNo;
using Xunit;

namespace TalroRixBlocks.Tests
{
    public class DigitalTests
    {
        static int Config(int device)
        {
            int config;
            new MccBoard().DioConfig.GetConfig(device, out config);
            return config;
        }

        [Fact]
        public void APortWrittenReadsBack()
        {
            new DOWriteByte { Port = DigitalPortType.FirstPortB, Value = 90.0 }.Run();
            DIReadByte read = new DIReadByte { Port = DigitalPortType.FirstPortB };
            int dataReady = 0;
            read.DataReady += delegate { dataReady++; };
            read.Run();
            Assert.Equal(90, (ushort)read.Value);
            Assert.Equal(1, dataReady);
        }

        [Fact]
        public void ABitWrittenReadsBack()
        {
            DIReadBit read = new DIReadBit { BitNumber = 5 };
            new DOWriteBit { BitNumber = 5, BitValue = 1 }.Run();
            read.Run();
            Assert.Equal(1, read.BitValue);
            new DOWriteBit { BitNumber = 5, BitValue = "0" }.Run();
            read.Run();
            Assert.Equal(0, read.BitValue);
        }

        // Devices: 0 the aux port, then A, B, CL and CH.
        [Theory]
        [InlineData(3, DigitalPortType.FirstPortA, 1, 8)]
        [InlineData(9, DigitalPortType.FirstPortB, 2, 2)]
        [InlineData(17, DigitalPortType.FirstPortCL, 3, 2)]
        [InlineData(23, DigitalPortType.FirstPortCH, 4, 8)]
        public void BitNumbersCountOnAcrossThePorts(int bit, DigitalPortType port, int device, int portValue)
        {
            new DOWriteByte { Port = port, Value = 0 }.Run();
            new DIReadByte { Port = port }.Run();
            new DOWriteBit { BitNumber = bit, BitValue = 1 }.Run();
            Assert.Equal(1, Config(device));
            DIReadBit readBit = new DIReadBit { BitNumber = bit };
            readBit.Run();
            Assert.Equal(1, readBit.BitValue);
            Assert.Equal(2, Config(device));
            DIReadByte read = new DIReadByte { Port = port };
            read.Run();
            Assert.Equal(portValue, (ushort)read.Value);
        }

        [Fact]
        public void BitsOnTheSecondDeviceKeepItsOtherOutputs()
        {
            new DOWriteByte { Port = DigitalPortType.SecondPortA, Value = 0 }.Run();
            new DIReadByte { Port = DigitalPortType.SecondPortA }.Run();
            new DOWriteByte { Port = DigitalPortType.SecondPortB, Value = 0x5A }.Run();
            // Each sets SecondPortA's direction, which clears port B's outputs, and writes them back.
            new DOWriteBit { BitNumber = 24, BitValue = 1 }.Run();
            DIReadBit readBit = new DIReadBit { BitNumber = 24 };
            readBit.Run();
            Assert.Equal(1, readBit.BitValue);
            DIReadByte read = new DIReadByte { Port = DigitalPortType.SecondPortB };
            read.Run();
            Assert.Equal(0x5A, (ushort)read.Value);
        }

        [Fact]
        public void TheAuxPortTakesBitsAndBytes()
        {
            new DOWriteByte { Port = DigitalPortType.AuxPort, Value = 0 }.Run();
            new DIReadByte { Port = DigitalPortType.AuxPort }.Run();
            Assert.Equal(2, Config(0));

            // Each bit written becomes an output of its own.
            new DOWriteBit { Port = PrimaryDigitalPortType.AuxPort, BitNumber = 1, BitValue = 1 }.Run();
            new DOWriteBit { Port = PrimaryDigitalPortType.AuxPort, BitNumber = 6, BitValue = 1 }.Run();
            int outMask;
            new MccBoard().DioConfig.GetDOutMask(0, out outMask);
            Assert.Equal(0x42, outMask);

            DIReadBit readBit = new DIReadBit { Port = PrimaryDigitalPortType.AuxPort, BitNumber = 6 };
            readBit.Run();
            Assert.Equal(1, readBit.BitValue);
            DIReadByte read = new DIReadByte { Port = DigitalPortType.AuxPort };
            read.Run();
            Assert.Equal(0x42, (ushort)read.Value);
        }

        [Theory]
        [InlineData(DigitalPortType.FirstPortCL, 16)]
        [InlineData(DigitalPortType.FirstPortA, 256)]
        [InlineData(DigitalPortType.FirstPortA, -1)]
        public void AValueThePortCantTakeIsReported(DigitalPortType port, int value)
        {
            DOWriteByte write = new DOWriteByte { Port = port, Value = value };
            Assert.Throws<TalroRixException>(() => write.Run());
        }

        [Fact]
        public void ABitThePortsLackIsReported()
        {
            Assert.Throws<TalroRixException>(() => new DOWriteBit { BitNumber = 48, BitValue = 1 }.Run());
            Assert.Throws<TalroRixException>(() => new DIReadBit { Port = PrimaryDigitalPortType.AuxPort, BitNumber = 8 }.Run());
            Assert.Throws<TalroRixException>(() => new DOWriteBit { BitValue = "high" }.Run());
        }

        [Fact]
        public void BoardInfoOfAPresentAndAMissingBoard()
        {
            Assert.False(string.IsNullOrWhiteSpace(new DIReadByte().BoardName));
            Assert.Equal("", new DIReadByte { Board = 4 }.BoardName);
            Assert.Throws<TalroRixException>(() => new DIReadByte { Board = 4 }.Run());

            AuxTester tester = new AuxTester(0);
            Assert.True(tester.HasAuxPort);
            Assert.True(tester.IsConfigurable);
            tester.BoardNumber = 4;
            Assert.False(tester.HasAuxPort);
        }
    }
}
