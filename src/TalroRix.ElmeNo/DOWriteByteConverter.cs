/*
 * Fixes the property grid order for DOWriteByte. Board, BoardName, Port, Value,
 * AllowThrowExceptions and Modifiers lead in that order, and PropertyDescriptorCollection.Sort
 * appends the remaining properties alphabetically. GetProperties copies the default descriptors
 * into a fresh collection and returns its sorted copy. GetPropertiesSupported returning true makes
 * a caller request this list.
 */
using System;
using System.ComponentModel;

namespace TalroRix.ElmeNo
{
    public class DOWriteByteConverter : TypeConverter
    {
        public DOWriteByteConverter()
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
                                  "Value",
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
