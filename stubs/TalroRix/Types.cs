// Stand-in for the TalroRix host's pin, event, error, converter and licence types: only what the
// blocks name.
using System;
using System.ComponentModel;
using System.Globalization;

namespace TalroRix
{
    public enum PinType { In, Out, BiDi, Break, BusConnection, Input, Output, Object, PropertyControlled }

    public enum PinGroup { None, ResponseDependent }

    public enum EventSelector { OutputData }

    public enum EventPriority { Priority1 }

    public class TalroRixException : Exception
    {
        public TalroRixException(string message, string controlName) : base(message) { }

        public TalroRixException(string message, string controlName, string propertyName) : base(message) { }
    }

    /// <summary>
    /// For object-typed pins: text entered in the grid is kept as the text itself.
    /// </summary>
    public class SimpleObjectConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value is string ? value : base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// For object-typed pins that take a number: text entered in the grid becomes a double.
    /// </summary>
    public class NumericInputConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            return text != null ? double.Parse(text, culture ?? CultureInfo.CurrentCulture) : base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// The licence provider behind Component.CheckLicense. This stand-in always refuses: it grants
    /// no licence, so LicenseManager.Validate throws LicenseException.
    /// </summary>
    public class TalroRixLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return null;
        }
    }
}
