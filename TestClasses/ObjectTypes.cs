/*
 * Stores an int, an enum, a string, a DateTime and a Primitive in object-typed fields, plus two
 * object arrays. Typed getters cast each value back.
 */
using System;

namespace TestClasses
{
    public class ObjectTypes
    {
        object intField = null;
        object enumField = null;
        object stringField = null;
        object dateField = null;
        object classField = null;

        object[,] regularObjects = null;
        object[][] irregularObjects = null;

        public ObjectTypes() {}
        public ObjectTypes(int i, Enumerated e, string s, DateTime d, Primitive c, object[,] ro, object[][] io)
        {
            intField = i;
            enumField = e;
            stringField = s;
            dateField = d;
            classField = c;

            regularObjects = ro;
            irregularObjects = io;
        }

        /// <summary>
        /// The parameterless constructor leaves these fields null. Unboxing null to int, Enumerated
        /// or DateTime throws NullReferenceException, while the string and Primitive getters just
        /// return null.
        /// </summary>
        public int IntField { get { return (int)intField; } }
        public Enumerated EnumField { get { return (Enumerated)enumField; } }
        public string StringField { get { return (string)stringField; } }
        public DateTime DateField { get { return (DateTime)dateField; } }
        public Primitive ClassField { get { return (Primitive)classField; } }

        public object[,] RegularObjects { get { return regularObjects; } }
        public object[][] IrregularObjects { get { return irregularObjects; } }
    }
}
