/*
 * Defines Struct, a value type made of public fields, and Base with its subclass Structured, which
 * spread private and protected fields over two levels. Structured's constructor passes five
 * arguments to Base and stores four more. It also sets an IntPtr and a field marked NonSerialized.
 */
using System;

using NStorage;

namespace TestClasses
{
    public struct Struct
    {
        public double doubleField;
        public string nullString;
        public string stringField;
        public Enumerated enumField;
        public object nullObject;
        public object objectField1;
        public object objectField2;
        /// <summary>
        /// A struct constructor must assign every field, so the two null fields are set explicitly.
        /// </summary>
        public Struct(double d, string s, Enumerated pe, object x1, object x2) {
            doubleField = d;
            nullString = null;
            stringField = s;
            enumField = pe;
            nullObject = null;
            objectField1 = x1;
            objectField2 = x2;
        }
    }

    public class Base
    {
        /// <summary>
        /// No constructor assigns nullString or nullClass, so both stay null.
        /// </summary>
        private string nullString = null;
        private string privateString = null;
        private DateTime privateDate;
        private Struct privateStruct;
        private Primitive nullClass = null;
        private Primitive privateClass1 = null;
        private Primitive privateClass2 = null;

        public Base() { }
        public Base(string ps, DateTime pd, Struct ss, Primitive pc, Primitives pt)
        {
            privateString = ps;
            privateDate = pd;
            privateStruct = ss;
            privateClass1 = pc;
            // pt is a Primitives stored in a Primitive field, so the field's runtime type is the
            // derived class.
            privateClass2 = pt;
        }

        public string NullString { get { return nullString; } }
        public string PrivateString { get { return privateString; } }
        public DateTime PrivateDate { get { return privateDate; } }
        public Struct PrivateStruct { get { return privateStruct; } }
        public Primitive NullClass { get { return nullClass; } }
        public Primitive PrivateClass1 { get { return privateClass1; } }
        public Primitive PrivateClass2 { get { return privateClass2; } }
    }

    public class Structured : Base
    {
        protected string protectedString = null;
        protected DateTime protectedDate;
        protected Primitive protectedClass1;
        protected Primitive protectedClass2;

        protected IntPtr intPointer;
        /// <summary>
        /// NonSerialized tells serializers that honour it to skip this field; the field also has no
        /// getter.
        /// </summary>
        [NonSerialized]
        protected string unsavedString;

        public Structured() { }
        public Structured(string ps, DateTime pd, Struct ss, Primitive pc, Primitives pt, string ps1, DateTime pd1, Primitive pc1, Primitives pt1)
            : base(ps, pd, ss, pc, pt)
        {
            // IntPtr.Zero is also the field's default value, so this assignment only makes it
            // explicit.
            intPointer = IntPtr.Zero;
            unsavedString = "do not save me";

            protectedString = ps1;
            protectedDate = pd1;
            protectedClass1 = pc1;
            protectedClass2 = pt1;
        }
        public string ProtectedString { get { return protectedString; } }
        public DateTime ProtectedDate { get { return protectedDate; } }
        public Primitive ProtectedClass1 { get { return protectedClass1; } }
        public Primitive ProtectedClass2 { get { return protectedClass2; } }
    }
}
