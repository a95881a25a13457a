/*
 * Describes how a scan is clocked, and lets the property grid edit it and the designer persist it.
 * ClockSettings holds a clock source, a rate and a burst-mode option; by default it uses the
 * internal clock at 1000 with burst mode disabled. ClockSettingsTypeConverter rebuilds a
 * ClockSettings from edited sub-property values through CreateInstance and shows it as a short
 * summary string. It also describes the object to designer serialization as a call to the
 * three-argument constructor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Windows.Forms;

namespace TalroRix.ElmeNo
{
    /// <summary>
    /// Where the scan's A/D clock comes from: the board's own pacer or the Ext Pacer pin.
    /// </summary>
    public enum ClockSource
    {
        Internal = 0,
        External = 1,
    }

    class ClockSettings
    {
        private ClockSource source;
        private int rate;
        private MccDaq.OptionState burstMode;

        public ClockSettings()
        {
            source = ClockSource.Internal;
            rate = 1000;
            burstMode = MccDaq.OptionState.Disabled;
        }

        public ClockSettings(ClockSource source, int rate, MccDaq.OptionState burstMode)
        {
            this.source = source;
            this.rate = rate;
            this.burstMode = burstMode;
        }

        [
        Category("Settings"),
        Description("Conversion signal source (Ext Pacer pin or internal on board clock")
        ]
        public ClockSource ClockSource
        {
            get
            {
                return source;
            }

            set
            {
                source = value;
            }
        }

        [
        Category("Settings"),
        Description("Sample rate in scans per second per channel")
        ]
        public int Rate
        {
            get
            {
                return rate;
            }

            set
            {
                rate = value;
            }
        }

        [
        Category("Settings"),
        Description("A/D sampling between channels")
        ]
        public MccDaq.OptionState BurstMode
        {
            get
            {
                return burstMode;
            }

            set
            {
                burstMode = value;
            }
        }

    }

    public class ClockSettingsTypeConverter : ExpandableObjectConverter
    {
        public ClockSettingsTypeConverter()
	    {
	    }
	    

	
	    /// <summary>
	    /// Returning true makes the property grid build a new object through CreateInstance when a
	    /// sub-property is edited, instead of setting the value on the existing one.
	    /// </summary>
	    public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
	    {
	        return true;
	    }

	    public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
	    {
	        // Keys must match the property names exactly. A missing key yields null, and unboxing
	        // null into ClockSource, int or OptionState throws.
	        object retValue = new ClockSettings((ClockSource)propertyValues["ClockSource"],
												(int)propertyValues["Rate"],
											    (MccDaq.OptionState)propertyValues["BurstMode"]
											   );
			
		    return retValue;
	    }
        
        
        // Override CanConvertTo to state you can convert from the composite
        // property to ClockSettings and InstanceDescriptor
        public override bool CanConvertTo(ITypeDescriptorContext context, 
            Type destinationType)
        {
            // String is not listed here; it falls through to the base converter, which reports
            // string as a supported destination.
            if (destinationType == typeof(ClockSettings) ||
                destinationType == typeof(InstanceDescriptor)) 
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }


        // Override ConvertTo to implement the conversion logic.
        public override object ConvertTo(ITypeDescriptorContext context, 
            System.Globalization.CultureInfo cInfo, object value, Type destinationType)
        {

            if (destinationType == typeof(string) && value.GetType() == typeof(ClockSettings))
            {

                ClockSettings cs = value as ClockSettings;
                string csString;

                // The summary starts with the source name and adds parts only where they apply.
                // Internal with burst enabled at 1000 gives Internal,BurstMode,1000Hz, while
                // External with burst disabled gives just External, because the rate is omitted
                // for an external clock.
                csString = Enum.GetName(cs.ClockSource.GetType(), cs.ClockSource);

                if (cs.BurstMode == MccDaq.OptionState.Enabled)
                    csString += "," + "BurstMode";
                if (cs.ClockSource == ClockSource.Internal)
                    csString += "," + cs.Rate.ToString() + "Hz";

                return csString;
            }

            else if (destinationType == typeof(InstanceDescriptor)) 
            {
                Type[] types = new Type[]{typeof(ClockSource), typeof(int),
                                          typeof(MccDaq.OptionState)};
                
                // The type list must match the three-argument constructor's parameters in order.
                // If that signature changes, GetConstructor returns null and the descriptor has no
                // constructor to emit.
                ConstructorInfo ci = typeof(ClockSettings).GetConstructor(types);

                ClockSettings cs = value as ClockSettings;

                object[] parameters = new object[]{cs.ClockSource, cs.Rate,
                                                   cs.BurstMode};

                // The serializer writes a call to that constructor with these three values, so
                // source, rate and burst mode all persist.
                return new InstanceDescriptor(ci, parameters);
            }
            return base.ConvertTo(context, cInfo, value, destinationType);
   
        }
    }

}
