/*
 * Fixes the property grid order for DOWriteBit. Board, BoardName, Port, BitNumber, BitValue,
 * AllowThrowExceptions and Modifiers come first in that order, and
 * PropertyDescriptorCollection.Sort puts every other property after them alphabetically.
 * GetProperties copies the default descriptors into a new collection and returns the sorted copy.
 * GetPropertiesSupported returning true lets a caller ask for this list.
 */
using System;
using System.ComponentModel;

namespace TalroRix.ElmeNo
{
    public class DOWriteBitConverter : TypeConverter
    {
        public DOWriteBitConverter()
        {
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection properties =
                TypeDescriptor.GetProperties(value, attributes);
            int count = properties.Count;
            PropertyDescriptor[] ordered = new PropertyDescriptor[count];
            string[] sortOrder = {"Board",
                                  "BoardName",
                                  "Port",
                                  "BitNumber",
                                  "BitValue",
                                  "AllowThrowExceptions",
                                  "Modifiers"};

            for (int i = 0; i < count; i++)
                ordered[i] = properties[i];

            PropertyDescriptorCollection orderedProperties = new
                PropertyDescriptorCollection(ordered);
            return orderedProperties.Sort(sortOrder);
        }
    }
}
