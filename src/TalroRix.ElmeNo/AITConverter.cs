/*
 * Gives the property grid a relabelled, fixed-order view of an AITrigger's properties.
 * AITConverter.GetProperties takes the default descriptors and wraps each one in AITPDVolts or
 * AITPDCounts, depending on the trigger's DataFormat. It then sorts the result by a fixed name
 * list. Both wrappers inherit AITPropertyDescriptor, which forwards value, type and reset calls to
 * the wrapped descriptor; they differ only in the suffix they add to TriggerValue's label.
 * AITrigger.DataFormat carries RefreshProperties.All, so changing the format makes the grid query
 * the converter again, and the label follows.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace TalroRix.ElmeNo
{
    /// <summary>
    /// Pass-through descriptor: each override answers from the wrapped descriptor, so subclasses
    /// need to override only what they change.
    /// </summary>
    class AITPropertyDescriptor : PropertyDescriptor
    {
        private PropertyDescriptor PD;

        public AITPropertyDescriptor(PropertyDescriptor PD)
            : base(PD)
        {
            this.PD = PD;
        }
        public override string DisplayName
        {
            get
            {
                return PD.DisplayName;
            }
        }

        public override bool CanResetValue(object component)
        {
            return PD.CanResetValue(component);
        }
        public override Type ComponentType
        {
            get { return PD.ComponentType; }
        }
        public override object GetValue(object component)
        {
            return PD.GetValue(component);
        }
        public override bool IsReadOnly
        {
            get { return PD.IsReadOnly; }
        }
        public override Type PropertyType
        {
            get { return PD.PropertyType; }
        }
        public override void ResetValue(object component)
        {
            PD.ResetValue(component);
        }
        public override void SetValue(object component, object value)
        {
            PD.SetValue(component, value);
        }
        public override bool ShouldSerializeValue(object component)
        {
            return PD.ShouldSerializeValue(component);
        }

    }
    class AITPDVolts : AITPropertyDescriptor
    {
        private PropertyDescriptor PD;

        public AITPDVolts(PropertyDescriptor PD)
            : base(PD)
        {
            this.PD = PD;
        }

        public override string DisplayName
        {
            get
            {
                // Matches on the display name, which equals the property name only while
                // TriggerValue has no DisplayName attribute. Renaming the property or adding such
                // an attribute sends it to the pass-through branch.
                if (PD.DisplayName == "TriggerValue")
                {
                    return "TriggerValue (Eng Units)";
                }
                else
                {
                    return PD.DisplayName;
                }
            }
        }
    }

    class AITPDCounts : AITPropertyDescriptor
    {
        private PropertyDescriptor PD;

        public AITPDCounts(PropertyDescriptor PD)
            : base(PD)
        {
            this.PD = PD;
        }

        public override string DisplayName
        {
            get
            {
                // Same match as AITPDVolts, with the Counts suffix instead.
                if (PD.DisplayName == "TriggerValue")
                {
                    return "TriggerValue (Counts)";
                }
                else
                {
                    return PD.DisplayName;
                }
            }
        }
    }


    class AITConverter : TypeConverter
    {

        public AITConverter()
        {
        }


        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true; // Display properities in the Property Editor
        }
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection PDC = TypeDescriptor.GetProperties(value, attributes);
            AITrigger AIT = value as AITrigger;
           
            // Typed as the base array so either wrapper array fits. Because of array covariance,
            // each branch must fill its array only with its own wrapper type.
            AITPropertyDescriptor[] ADPDArray = null;
            // Names listed here come first, in this order; Sort places every other property after
            // them in its default, usually alphabetical, order.
            String[] sortOrder = { "Board", "BoardName", 
                                      "Channel", "Range", "DataFormat",
                                      "TriggerType", "TriggerValue",
                                      "AllowThrowExceptions","Modifiers"};

            if (AIT.DataFormat == DataFormat.EngineeringUnits)
            {
                ADPDArray = new AITPDVolts[PDC.Count];
                for (int i = 0; i < PDC.Count; i++)
                {
                    ADPDArray[i] = new AITPDVolts(PDC[i]);
                }
            }
            else if (AIT.DataFormat == DataFormat.Counts)
            {

                ADPDArray = new AITPDCounts[PDC.Count];
                for (int i = 0; i < PDC.Count; i++)
                {
                    ADPDArray[i] = new AITPDCounts(PDC[i]);
                }
            }
            
            PropertyDescriptorCollection retPDC = new PropertyDescriptorCollection(ADPDArray);

            return retPDC.Sort(sortOrder);
            
        }

    }
}
