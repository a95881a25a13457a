/*
 * Describes how A/D data is presented, either as raw counts or through a linear Scaling, together
 * with a units label. The property grid can edit this choice and the designer can persist it.
 * DataFormatX keeps its Scaling's internal Enabled flag equal to whether Format is UseScaling, in
 * both the three-argument constructor and the Format setter. DataFormatConverter shows the object
 * as an expandable entry with a blank summary, rebuilds it from edited sub-properties through
 * CreateInstance, and serializes it as a call to that constructor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Security.Permissions;

namespace TalroRix.ElmeNo
{
    /// <summary>
    /// How DataFormatX presents the A/D data: raw counts, or counts through its Scaling.
    /// </summary>
    public enum Format
    {
        Counts = 0,
        UseScaling = 1,
    }

    [TypeConverter(typeof(DataFormatConverter))]
    public class DataFormatX
    {
        private Format format;
        private Scaling scaling;
        private string units;

        public DataFormatX()
        {
            format = Format.Counts;
            // Defaults are raw counts, identity scaling (multiplier 1, offset 0) and a Counts
            // label. That scaling's Enabled flag keeps its default false, which matches
            // Format.Counts.
            scaling = new Scaling(1, 0);
            units = "Counts";
        }

        public DataFormatX(Format dataFormat, Scaling scaling, string units)
        {
            this.format = dataFormat;
            this.scaling = scaling;
            // Enabled is derived from the format because the persisted Scaling carries only
            // multiplier and offset; UseScaling with new Scaling(2, 1) leaves that scaling
            // enabled. The flag is set on the instance passed in, which this object then shares
            // with the caller.
            this.scaling.Enabled = format == Format.UseScaling;
            this.units = units;
        }

        [
        Category("Settings"),
        Description("A/D Data format")
        ]
        public Format Format
        {
            get
            {
                return format;
            }
            set
            {
                format = value;
                scaling.Enabled = format == Format.UseScaling;
            }
        }

        [
        Category("Settings"),
        Description("Scaling to apply on the A/D values")
        ]
        public Scaling Scaling
        {
            get
            {
                return scaling;
            }
            // A newly assigned Scaling keeps its own Enabled flag; only the constructor and the
            // Format setter bring the flag back in line with Format.
            set
            {
                scaling = value;
            }
        }

        [
        Category("Settings"),
        Description("Volts,Amps,etc..")
        ]
        public string Units
        {
            get
            {
                return units;
            }
            set
            {
                units = value;
            }
        }

    }


	public class DataFormatConverter : TypeConverter
	{
		public DataFormatConverter()
		{
		}
	

		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true; // Display properities in the Property Editor
		}
        
		/// <summary>
		/// Returns the default descriptors unchanged. Being a plain TypeConverter, the class relies
		/// on this and GetPropertiesSupported to make the entry expandable.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection PDC = TypeDescriptor.GetProperties(value, attributes);
            return PDC;
            
		}


	    public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
	    {
	        return true;
	    }

	    public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
	    {
	        // Keys must match the property names. A missing Format key makes the unboxing cast
	        // throw, while missing Scaling or Units gives null; a null Scaling then fails in the
	        // constructor when its Enabled flag is set.
	        object retValue = new DataFormatX((Format)propertyValues["Format"],
	                               (Scaling)propertyValues["Scaling"],
	                               (String)propertyValues["Units"]);
	        return retValue;
	    }

        // Override CanConvertTo to state you can convert from the composite
        // property to the string and InstanceDescriptor
        public override bool CanConvertTo(ITypeDescriptorContext context, 
            Type destinationType)
        {
            if (destinationType == typeof(InstanceDescriptor) ||
 				destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }


        // Override ConvertTo to implement the conversion logic.
        public override object ConvertTo(ITypeDescriptorContext context, 
            System.Globalization.CultureInfo cInfo, object value, Type destinationType)
        {
            // An empty summary leaves the entry's text blank, so the values appear only when it is
            // expanded.
            if (destinationType == typeof(string))
            {
                // Convert this to a string so the property editor shows this string in the property
                return "";
            }

            else if (destinationType == typeof(InstanceDescriptor)) 
            {
                Type[] t = new Type[]{typeof(Format), typeof(Scaling),
                                      typeof(String)};
                
                ConstructorInfo ci = typeof(DataFormatX).GetConstructor(t);

                DataFormatX DF = value as DataFormatX;

                // The Scaling argument is serialized through its own converter. Enabled is not
                // among the arguments, but the constructor re-derives it from Format on reload.
                object[] obj = new object[]{DF.Format , DF.Scaling, DF.Units};

                return new InstanceDescriptor(ci, obj);
            }
            return base.ConvertTo(context, cInfo, value, destinationType);
        }
    }


    
    
}
