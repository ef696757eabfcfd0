/*
 * Turns an object's stored properties into a list of name/value records as soon as it is
 * constructed. GetStoredProperties picks the properties, each value is read by reflection and
 * converted with PrimitiveToString, and the records are exposed through PropertyRecords.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NStorage
{
    public class AttributeItem
    {
        protected Object attributes;
        protected List<SimplePropertyDataRecord> records;

        public AttributeItem(Object x)
        {
            this.attributes = x;
            this.records = this.ExtractProperties();
        }

        public List<SimplePropertyDataRecord> PropertyRecords
        {
            get 
            {
                return this.records;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when the wrapped object is null. An override runs
        /// from the base constructor, before any derived constructor body.
        /// </summary>
        protected virtual List<SimplePropertyDataRecord> ExtractProperties()
        {
            List<SimplePropertyDataRecord> result = null;

            if (this.attributes != null)
            {
                result = new List<SimplePropertyDataRecord>();

                // Get all storeable properties
                List<PropertyInfo> props;
                int count = Utilities.GetStoredProperties(this.attributes, out props);

                // Create Property records
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        object o = props[i].GetValue(this.attributes, null);
                        string name = props[i].Name;
                        string value = Utilities.PrimitiveToString(o);
                        result.Add(new SimplePropertyDataRecord(name, value));
                    }
                }
            }

            return result;
        }
    }
}
