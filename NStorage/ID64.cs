/*
 * Wraps a 64-bit identifier that is written as '~' followed by the number; StringConverter reads
 * the bare number back, and NULL gives null.
 */
using System;

namespace NStorage
{
    public class ID64
    {
        protected ulong id;

        public ID64(ulong x)
        {
            this.id = x;
        }

        public ulong ID
        {
            get 
            {
                return this.id;
            }
        }

        public static Object StringConverter(string value, System.Type type)
        {
            if (value == "NULL") return null;

            // UInt64.Parse uses the current culture and throws on text that is not a number.
            ulong id = System.UInt64.Parse(value);
        
            return new ID64(id);
        }
   
        public override string ToString()
        {
            return '~' + Utilities.PrimitiveToString(id);
        }
    }
}
