/*
 * Fixes the property grid order for DIReadByte. Board, BoardName, Port, AllowThrowExceptions and
 * Modifiers lead in that order, and PropertyDescriptorCollection.Sort appends every other property
 * alphabetically. GetProperties copies the default descriptors into a fresh collection and returns
 * its sorted copy. GetPropertiesSupported returning true is what makes a caller request this list.
 */
using System;
using System.ComponentModel;


namespace TalroRix.ElmeNo
{
    public class DIReadByteConverter : TypeConverter
    {
        public DIReadByteConverter()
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
