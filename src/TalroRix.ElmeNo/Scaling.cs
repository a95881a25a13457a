/*
 * Holds a linear transform, multiplier * x + offset, for analog input values, plus an internal
 * Enabled flag that DataFormatX sets to mark whether the transform is in use. ScalingConverter
 * makes the object expandable in the property grid and rebuilds it from edited Multiplier and
 * Offset values. It summarizes the object as Enabled or Disabled and persists it as a call to the
 * two-argument constructor.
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
    [TypeConverter(typeof(ScalingConverter))]
    public class Scaling
    {
        private double multiplier;
        private double offset;
        private bool enabled;

        /// <summary>
        /// The internal parameterless form gives the identity transform; the converter and the
        /// designer use the public two-argument constructor instead.
        /// </summary>
        internal Scaling()
        {
            multiplier = 1;
            offset = 0;
            enabled = false;
        }

        /// <summary>
        /// Enabled is not set here and keeps the field default of false; owners such as DataFormatX
        /// set it afterwards.
        /// </summary>
        public Scaling(double multiplier, double offset)
        {
            this.multiplier = multiplier;
            this.offset = offset;
        }

        [
        Category("Settings"),
        Description("Scaling multiplier for the analog input data")
        ]
        public double Multiplier
        {
            get
            {
                return multiplier;
            }

            set
            {
                multiplier = value;
            }
        }
        [
        Category("Settings"),
        Description("Scaling offset for the analog input data")
        ]
        public double Offset
        {
            get
            {
                return offset;
            }

            set
            {
                offset = value;
            }
        }

        /// <summary>
        /// Internal and hidden from the grid, so only code in this assembly, such as DataFormatX,
        /// changes it.
        /// </summary>
        [
        Browsable(false)
        ]
        internal bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        /// <summary>
        /// Example: multiplier 0.5 and offset -1 map a value of 10 to 4. The int is converted to
        /// double before multiplying, so large counts cannot overflow integer arithmetic. The
        /// result ignores Enabled; checking the flag is up to the caller.
        /// </summary>
        internal double ApplyLinear(int Value)
        {
            return multiplier * Value + offset;
        }
        internal double ApplyLinear(double Value)
        {
            return multiplier * Value + offset;
        }

    }



    class ScalingConverter : TypeConverter
    {

        public ScalingConverter()
        {
        }


        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true; // Display properities in the Property Editor
        }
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
            // Unboxing requires the stored values to be doubles, and a missing key makes the cast
            // throw. The rebuilt object starts with Enabled false, whatever the edited one had.
            object retValue = new Scaling((double)propertyValues["Multiplier"],
                                    (double)propertyValues["Offset"]);
                                    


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
            if (destinationType == typeof(string))
            {
                string Enabled;
                // The summary reflects only the Enabled flag, not the multiplier or offset; the
                // direct cast throws for a value of any other type.
                Scaling SC = (Scaling)value;
                if (SC.Enabled == true)
                    Enabled = "Enabled";
                else
                    Enabled = "Disabled";

                // Convert this to a string so the property editor shows this string in the property
                return Enabled;
            }

            else if (destinationType == typeof(InstanceDescriptor))
            {
                // Must match the public two-argument constructor. Enabled is not carried, so a
                // reloaded Scaling stays disabled until its owner sets the flag, as the
                // DataFormatX constructor does.
                Type[] t = new Type[]{typeof(double), typeof(double)};

                ConstructorInfo ci = typeof(Scaling).GetConstructor(t);

                Scaling SC = (Scaling)value;

                object[] obj = new object[] { SC.Multiplier, SC.Offset };

                return new InstanceDescriptor(ci, obj);
            }
            return base.ConvertTo(context, cInfo, value, destinationType);
        }
    }


}
