using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Reflection;
using MccDaq;
using TalroRix.ElmeNo;
using Xunit;

namespace TalroRixBlocks.Tests
{
    public class DesignerTests
    {
        /// <summary>The labels the designer's grid shows, in order, through the block's own converter.</summary>
        static string[] Grid(object block)
        {
            return TypeDescriptor.GetConverter(block).GetProperties(null, block, new Attribute[] { BrowsableAttribute.Yes })
                .Cast<PropertyDescriptor>().Select(property => property.DisplayName).ToArray();
        }

        /// <summary>The designer's code for a value: a call to a public constructor, run again.</summary>
        static object SavedAndLoaded(TypeConverter converter, object value)
        {
            InstanceDescriptor descriptor = (InstanceDescriptor)converter.ConvertTo(value, typeof(InstanceDescriptor));
            Assert.True(((ConstructorInfo)descriptor.MemberInfo).IsPublic);
            return descriptor.Invoke();
        }

        [Fact]
        public void EachConverterListsItsBlocksPropertiesInOrder()
        {
            Assert.Equal(new[] { "Board", "BoardName", "Channel", "Range", "DataFormat" }, Grid(new AIRead()));
            Assert.Equal(new[] { "Board", "BoardName", "Port", "BitNumber" }, Grid(new DIReadBit()));
            Assert.Equal(new[] { "Board", "BoardName", "Port" }, Grid(new DIReadByte()));
            Assert.Equal(new[] { "Board", "BoardName", "Port", "BitNumber", "BitValue" }, Grid(new DOWriteBit()));
            Assert.Equal(new[] { "Board", "BoardName", "Port", "Value" }, Grid(new DOWriteByte()));
            Assert.Equal(new[] { "Board", "BoardName", "FirstChannel", "LastChannel", "CountPerChannel", "Range", "DataFormat",
                "ClockRate", "ClockSource", "BurstMode", "IOMode", "ScanMode", "ConvertData", "SoftwareCalibration",
                "TriggerEnabled", "TriggerType", "TriggerHighThreshold (Counts)", "TriggerLowThreshold (Counts)" }, Grid(new AIScan()));
        }

        [Fact]
        public void AITriggersLabelFollowsItsDataFormat()
        {
            AITrigger trigger = new AITrigger();
            Assert.Equal(new[] { "Board", "BoardName", "Channel", "Range", "DataFormat", "TriggerType", "TriggerValue (Eng Units)" }, Grid(trigger));
            trigger.DataFormat = DataFormat.Counts;
            Assert.Equal("TriggerValue (Counts)", Grid(trigger)[6]);
        }

        [Fact]
        public void ClockSettingsShowsCreatesAndDescribesItself()
        {
            ClockSettingsTypeConverter converter = new ClockSettingsTypeConverter();
            Assert.Equal("Internal,BurstMode,1000Hz", converter.ConvertToString(new ClockSettings(ClockSource.Internal, 1000, OptionState.Enabled)));
            Assert.Equal("External", converter.ConvertToString(new ClockSettings(ClockSource.External, 500, OptionState.Disabled)));

            object created = converter.CreateInstance(null, new Hashtable
                { { "ClockSource", ClockSource.External }, { "Rate", 250 }, { "BurstMode", OptionState.Enabled } });
            InstanceDescriptor descriptor = (InstanceDescriptor)converter.ConvertTo(created, typeof(InstanceDescriptor));
            ClockSettings rebuilt = (ClockSettings)descriptor.Invoke();
            Assert.Equal(ClockSource.External, rebuilt.ClockSource);
            Assert.Equal(250, rebuilt.Rate);
            Assert.Equal(OptionState.Enabled, rebuilt.BurstMode);
        }

        [Fact]
        public void DataFormatAndScalingConvertersShowAndCreate()
        {
            ScalingConverter scalingConverter = new ScalingConverter();
            Scaling scaling = (Scaling)scalingConverter.CreateInstance(null, new Hashtable { { "Multiplier", 0.5 }, { "Offset", -10.0 } });
            Assert.Equal(new[] { 0.5, -10.0 }, new[] { scaling.Multiplier, scaling.Offset });
            Assert.Equal("Disabled", scalingConverter.ConvertToString(scaling));

            DataFormatConverter formatConverter = new DataFormatConverter();
            DataFormatX format = (DataFormatX)formatConverter.CreateInstance(null, new Hashtable
                { { "Format", Format.UseScaling }, { "Scaling", scaling }, { "Units", "Volts" } });
            Assert.Equal("Enabled", scalingConverter.ConvertToString(format.Scaling));
            Assert.Equal("", formatConverter.ConvertToString(format));

            // The grid expands both, and the designer saves both as code.
            Assert.Equal(new[] { "Multiplier", "Offset" }, Grid(scaling));
            Assert.Equal(new[] { "Format", "Scaling", "Units" }, Grid(format));
            Scaling savedScaling = (Scaling)SavedAndLoaded(scalingConverter, scaling);
            Assert.Equal(new[] { 0.5, -10.0 }, new[] { savedScaling.Multiplier, savedScaling.Offset });
            DataFormatX saved = (DataFormatX)SavedAndLoaded(formatConverter, format);
            Assert.Equal(Format.UseScaling, saved.Format);
            Assert.Equal("Volts", saved.Units);
            Assert.Equal("Enabled", scalingConverter.ConvertToString(saved.Scaling));
            format.Format = Format.Counts;
            Assert.Equal("Disabled", scalingConverter.ConvertToString(scaling));
        }
    }
}
