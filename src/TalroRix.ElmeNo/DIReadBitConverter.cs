/*
 * Gives the property grid a fixed order for DIReadBit's properties. Board, BoardName, Port,
 * BitNumber, AllowThrowExceptions and Modifiers come first in that order, and
 * PropertyDescriptorCollection.Sort places any remaining properties after them alphabetically.
 * GetProperties copies the default descriptors into a new collection and returns a sorted copy of
 * it. Returning true from GetPropertiesSupported is what makes a caller ask for that list.
 */
using System;
using System.ComponentModel;


namespace TalroRix.ElmeNo
{
    public class DIReadBitConverter : TypeConverter
    {
        public DIReadBitConverter()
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
