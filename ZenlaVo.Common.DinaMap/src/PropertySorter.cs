/*
 * Type converter that lets a property grid expand an object and lists its properties in
 * PropertyOrderAttribute order. Each property becomes a PropertyOrderPair, and the pairs sort by
 * order and then by name. The descriptor collection is then re-sorted to that sequence of names.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace ZenlaVo.Common.DinaMap
{
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
            ArrayList orderedProperties = new ArrayList();

            foreach (PropertyDescriptor pd in pdc)
            {
                Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
                if (attribute != null)
				{
                    PropertyOrderAttribute poa = (PropertyOrderAttribute)attribute;
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, poa.Order));
				}
                else
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, 0));
            }
            orderedProperties.Sort();

            ArrayList names = new ArrayList();
            foreach (PropertyOrderPair pop in orderedProperties)
            {
                names.Add(pop.Name);
            }
            
            // Sorting by the name array puts the descriptors in exactly the computed order.
            return pdc.Sort((string[])names.ToArray(typeof(string)));

         }
    }
}
