/*
 * Supplies the property grid's view of an analog-input scan component as an expandable entry whose
 * properties are relabelled and placed in a fixed order. AnalogInScanConverter.GetProperties wraps
 * each default descriptor in AIScanPDCounts and sorts the result by a name list.
 * AinScanPropertyDescriptor forwards values, types and resets to the wrapped descriptor and
 * renames a property called Trigger to Trigger/Gate. Its AIScanPDVolts and AIScanPDCounts
 * subclasses add a Volts or Counts suffix to the two trigger threshold labels. Unlike
 * AITConverter, the choice of wrapper here does not depend on any data format.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Security.Permissions;


namespace TalroRix.ElmeNo
{
    public class AnalogInScanConverter : ExpandableObjectConverter
    {
        
        public AnalogInScanConverter()
        {
        }


        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true; // Display properities in the Property Editor
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection propertyDescCollection = TypeDescriptor.GetProperties(value, attributes);

            int propertyDescCount = propertyDescCollection.Count;
            AinScanPropertyDescriptor[] PDArray = 
                new AinScanPropertyDescriptor[propertyDescCount];
            // Names listed here come first, in this order; Sort places any other property after
            // them in its default, usually alphabetical, order.
            String[] sortOrder = { "Board", "BoardName",
                                     "FirstChannel", "LastChannel", "CountPerChannel", "Range", "DataFormat",
                                     "ClockRate", "ClockSource", "BurstMode",
                                     "IOMode", "ScanMode", "ConvertData", "SoftwareCalibration",
                                     "TriggerEnabled", "TriggerType",
                                     "TriggerHighThreshold", "TriggerLowThreshold",
                                     "AllowThrowExceptions","Modifiers"};

            // Every descriptor is wrapped as Counts whatever the component's settings, so the
            // threshold labels read (Counts). The array created above is replaced, and holding the
            // subclass array in the base-typed variable relies on array covariance.
            PDArray = new AIScanPDCounts[propertyDescCollection.Count];
            for (int i = 0; i < propertyDescCollection.Count; i++)
            {
                PDArray[i] = new AIScanPDCounts(propertyDescCollection[i]);
            }
            
            PropertyDescriptorCollection PDCReturn = new PropertyDescriptorCollection(PDArray);

            return PDCReturn.Sort(sortOrder);
        }



        /// <summary>
        /// Both conversions defer to ExpandableObjectConverter, so string and other conversions
        /// behave exactly as in the base converter.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo cInfo, object value, Type destinationType)
        {
            return base.ConvertTo(context, cInfo, value, destinationType);
        }

    }

    class AinScanPropertyDescriptor : PropertyDescriptor
    {
        PropertyDescriptor propertyDesc;

        public AinScanPropertyDescriptor(PropertyDescriptor propertyDesc)
            : base(propertyDesc)
        {
            this.propertyDesc = propertyDesc;
        }

        /// <summary>
        /// Falls back to writable when no descriptor is wrapped; the other members read the wrapped
        /// descriptor without such a check.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                if (propertyDesc != null)
                    return propertyDesc.IsReadOnly;
                else
                    return false;
            }
        }

        public override string DisplayName
        {
            get
            {
                // Tests the programmatic Name rather than the display name, so the rename holds
                // even if a DisplayName attribute is present.
                string s = propertyDesc.Name;
                if (s == "Trigger")
                {
                    return "Trigger/Gate";
                }
                else
                {
                    return propertyDesc.DisplayName;
                }
                
            }
        }


        public override Type ComponentType
        {
            get { return propertyDesc.ComponentType; }
        }
        public override Type PropertyType
        {
            get { return propertyDesc.PropertyType; }
        }
        public override bool CanResetValue(object component)
        {
            return propertyDesc.CanResetValue(component);
        }
        public override object GetValue(object component)
        {
            return propertyDesc.GetValue(component);
        }
        public override void ResetValue(object component)
        {
            propertyDesc.ResetValue(component);
        }
        public override void SetValue(object component, object value)
        {
            propertyDesc.SetValue(component, value);
        }
        public override bool ShouldSerializeValue(object component)
        {
            return propertyDesc.ShouldSerializeValue(component);
        }

    }


    class AIScanPDVolts : AinScanPropertyDescriptor
    {
        /// <summary>
        /// A separate reference to the same descriptor the base class holds, read by DisplayName
        /// below.
        /// </summary>
        private PropertyDescriptor PD;

        public AIScanPDVolts(PropertyDescriptor PD)
            : base(PD)
        {
            this.PD = PD;
        }

        /// <summary>
        /// Checks the wrapped descriptor's display name and returns it unchanged for anything but
        /// the two thresholds. The base class's Trigger/Gate rename is not applied on this path.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (PD.DisplayName == "TriggerHighThreshold")
                {
                    return "TriggerHighThreshold (Volts)";
                }

                else if (PD.DisplayName == "TriggerLowThreshold")
                {
                    return "TriggerLowThreshold (Volts)";
                }
                else
                {
                    return PD.DisplayName;
                }
            }
        }
    }

    class AIScanPDCounts : AinScanPropertyDescriptor
    {
        private PropertyDescriptor PD;

        public AIScanPDCounts(PropertyDescriptor PD)
            : base(PD)
        {
            this.PD = PD;
        }

        /// <summary>
        /// Same lookup as AIScanPDVolts with the Counts suffix. For other properties it returns the
        /// wrapped display name directly, bypassing the base DisplayName.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (PD.DisplayName == "TriggerHighThreshold")
                {
                    return "TriggerHighThreshold (Counts)";
                }

                else if (PD.DisplayName == "TriggerLowThreshold")
                {
                    return "TriggerLowThreshold (Counts)";
                }
                else
                {
                    return PD.DisplayName;
                }
            }
        }
    }


}
