using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using TalroRix;
using TalroRix.NumericConverter;
using Component = TalroRix.Component;
using Xunit;

namespace TalroRixBlocks.Tests
{
    public class NumericConverterTests
    {
        /// <summary>
        /// FromHex and ToHex check their licence first thing in their constructors, and it is
        /// refused. The tests begin behind that check: the block made without its constructor,
        /// then the host's Component constructor run on it.
        /// </summary>
        static T BehindTheLicenceCheck<T>() where T : Component
        {
            T block = (T)FormatterServices.GetUninitializedObject(typeof(T));
            typeof(Component).GetConstructor(Type.EmptyTypes).Invoke(block, null);
            return block;
        }

        static FromHex NewFromHex(ValueSize size, ValueRange range)
        {
            FromHex block = BehindTheLicenceCheck<FromHex>();
            block.ValueSize = size;
            block.ValueRange = range;
            return block;
        }

        static ToHex NewToHex(ValueSize size, bool upperCase)
        {
            ToHex block = BehindTheLicenceCheck<ToHex>();
            block.ValueSize = size;
            block.UpperCase = upperCase;
            return block;
        }

        static string Error(Component block)
        {
            return Assert.Throws<TalroRixException>(() => block.Run()).Message;
        }

        [Fact]
        public void TheLicenceRefusesBothBlocks()
        {
            Assert.Throws<LicenseException>(() => new FromHex());
            Assert.Throws<LicenseException>(() => new ToHex());
        }

        [Theory]
        [InlineData(ValueSize.Byte, ValueRange.Signed, "80", -128)]
        [InlineData(ValueSize.Byte, ValueRange.Unsigned, "80", 128)]
        [InlineData(ValueSize.Word, ValueRange.Signed, "FFFF", -1)]
        [InlineData(ValueSize.Word, ValueRange.Unsigned, "ffff", 65535)]
        [InlineData(ValueSize.DoubleWord, ValueRange.Signed, "80000000", -2147483648)]
        [InlineData(ValueSize.DoubleWord, ValueRange.Unsigned, "80000000", 2147483648)]
        public void FromHexReadsEachSizeSignedAndUnsigned(ValueSize size, ValueRange range, string hex, long expected)
        {
            FromHex block = NewFromHex(size, range);
            int dataReady = 0;
            block.DataReady += delegate { dataReady++; };
            block.HexValue = hex;
            block.Run();
            Assert.Equal(expected, (long)block.DecimalValue);
            Assert.Equal(1, dataReady);
        }

        [Fact]
        public void FromHexReadsArrays()
        {
            FromHex block = NewFromHex(ValueSize.Word, ValueRange.Unsigned);
            block.HexValue = new[] { "A", "ff" };
            block.Run();
            Assert.Equal(new long[] { 10, 255 }, (long[])block.DecimalValue);
            block.HexValue = new[,] { { "1", "10" }, { "7FFF", "FFFF" } };
            block.Run();
            Assert.Equal(new long[,] { { 1, 16 }, { 32767, 65535 } }, (long[,])block.DecimalValue);
        }

        [Fact]
        public void FromHexReportsInvalidInputUntilAValidOne()
        {
            FromHex block = NewFromHex(ValueSize.Byte, ValueRange.Signed);
            block.HexValue = "1FF";
            Assert.Equal("Invalid value.", Error(block));
            block.HexValue = new[] { "1", "0x2" };
            Assert.Equal("Invalid value in input array.", Error(block));
            block.HexValue = new[,] { { "1" }, { "-2" } };
            Assert.Equal("Invalid value in input array.", Error(block));
            block.HexValue = new string[1, 1, 1];
            Assert.Equal("Invalid array dimension.", Error(block));
            block.HexValue = "7F";
            block.Run();
            Assert.Equal(127L, block.DecimalValue);
        }

        [Theory]
        [InlineData(ValueSize.Byte, 200, true, "C8")]
        [InlineData(ValueSize.Byte, -1, true, "FF")]
        [InlineData(ValueSize.Word, 10, true, "000A")]
        [InlineData(ValueSize.Word, -2, false, "fffe")]
        [InlineData(ValueSize.DoubleWord, 3000000000, false, "b2d05e00")]
        [InlineData(ValueSize.DoubleWord, -1, true, "FFFFFFFF")]
        public void ToHexWritesEachSizeSignedAndUnsigned(ValueSize size, long value, bool upperCase, string expected)
        {
            ToHex block = NewToHex(size, upperCase);
            int dataReady = 0;
            block.DataReady += delegate { dataReady++; };
            block.DecimalValue = value;
            block.Run();
            Assert.Equal(expected, block.HexValue);
            Assert.Equal(1, dataReady);
        }

        [Fact]
        public void ToHexWritesArrays()
        {
            ToHex block = NewToHex(ValueSize.Byte, true);
            block.DecimalValue = new[] { 1, 255 };
            block.Run();
            Assert.Equal(new[] { "01", "FF" }, (string[])block.HexValue);
            block.DecimalValue = new[,] { { 1, 2 }, { -1, 16 } };
            block.Run();
            Assert.Equal(new[,] { { "01", "02" }, { "FF", "10" } }, (string[,])block.HexValue);
        }

        [Fact]
        public void ToHexReportsInvalidInputUntilAValidOne()
        {
            ToHex block = NewToHex(ValueSize.Byte, true);
            block.DecimalValue = 256;
            Assert.Equal("Invalid value.", Error(block));
            block.DecimalValue = new[] { 1, -129 };
            Assert.Equal("Invalid value in input array.", Error(block));
            block.DecimalValue = new object[,] { { 1, "x" } };
            Assert.Equal("Invalid value in input array.", Error(block));
            block.DecimalValue = new int[1, 1, 1];
            Assert.Equal("Invalid array dimension.", Error(block));
            block.ValueSize = ValueSize.Word;
            block.DecimalValue = 300;
            block.ValueSize = ValueSize.Byte;
            Assert.Equal("Invalid value.", Error(block));
            block.DecimalValue = "-128";
            block.Run();
            Assert.Equal("80", block.HexValue);
        }
    }
}
