/*
 * Nested and NestedGenerics<T> hold values that are set only through their full constructors and
 * read back through get-only properties. Each declares an enum and a class inside itself, so
 * callers reach them as Nested.NestedClass or NestedGenerics<T>.NestedGenericClass. The
 * parameterless constructors leave every field at its default: 0.0 for doubles, the first enum
 * member for enums, null for references, and default(T) for the generic field.
 */
namespace TestClasses
{
    public class Nested
    {
        public enum NestedEnum { neZero, neOne, neTwo, neThree, neFour, neFive };

        double doubleField;
        NestedEnum nestedEnumFiled;

        /// <summary>
        /// Uses the outer NestedEnum without qualification because it is in the enclosing type's
        /// scope. The parameterless constructor leaves StringValue null and NestedNestedValue at
        /// neZero.
        /// </summary>
        public class NestedClass
        {
            string stringField;
            NestedEnum nestedNestedEnumField;

            public string StringValue
            {
                get { return stringField; }
            }

            public NestedEnum NestedNestedValue
            {
                get { return nestedNestedEnumField; }
            }

            public NestedClass()
            {
            }

            public NestedClass(string s, NestedEnum ne)
            {
                stringField = s;
                nestedNestedEnumField = ne;
            }
        }

        NestedClass nestedObject;
        NestedEnum[] nestedEnums;
        NestedClass[] nestedObjects;

        public double DoubleValue
        {
            get { return doubleField; }
        }

        public NestedEnum NestedEnumValue
        {
            get { return nestedEnumFiled; }
        }

        public NestedClass NestedObject
        {
            get { return nestedObject; }
        }

        public NestedEnum[] NestedEnums
        {
            get { return nestedEnums; }
        }

        public NestedClass[] NestedObjects
        {
            get { return nestedObjects; }
        }

        public Nested()
        {
        }

        /// <summary>
        /// Stores the array references as given, not copies. Later changes the caller makes to
        /// elements of nes or nos therefore show through NestedEnums and NestedObjects.
        /// </summary>
        public Nested(double d, NestedEnum ne, NestedClass no, NestedEnum[] nes, NestedClass[] nos)
        {
            this.doubleField = d;
            this.nestedEnumFiled = ne;
            this.nestedObject = no;
            this.nestedEnums = nes;
            this.nestedObjects = nos;
        }
    }

    /// <summary>
    /// The enum and class are declared inside a generic type, so each T gives distinct types.
    /// NestedGenerics&lt;int&gt;.NestedGenericClass is not the same type as
    /// NestedGenerics&lt;string&gt;.NestedGenericClass, and an object built for one T cannot be
    /// passed to another T's constructor.
    /// </summary>
    public class NestedGenerics<T>
    {
        public enum NestedGenericEnum { ngeZero, ngeOne, ngeTwo, ngeThree, ngeFour, ngeFive };

        double doubleField;
        NestedGenericEnum nestedGenericEnumFiled;

        public class NestedGenericClass
        {
            string stringField;
            NestedGenericEnum nestedNestedGenericEnumField;

            public string StringValue
            {
                get { return stringField; }
            }

            public NestedGenericEnum NestedNestedGenericValue
            {
                get { return nestedNestedGenericEnumField; }
            }

            public NestedGenericClass()
            {
            }

            public NestedGenericClass(string s, NestedGenericEnum ne)
            {
                stringField = s;
                nestedNestedGenericEnumField = ne;
            }
        }

        NestedGenericClass nestedGenericObject;
        /// <summary>
        /// Holds default(T) after the parameterless constructor, which is 0 for int and null for
        /// reference types.
        /// </summary>
        T genericTypeField;

        public double DoubleValue
        {
            get { return doubleField; }
        }

        public NestedGenericEnum NestedGenericEnumValue
        {
            get { return nestedGenericEnumFiled; }
        }

        public NestedGenericClass NestedGenericObject
        {
            get { return nestedGenericObject; }
        }

        public T GenericTypeValue
        {
            get { return genericTypeField; }
        }

        public NestedGenerics()
        {
        }

        public NestedGenerics(T gt, double d, NestedGenericEnum nge, NestedGenericClass ngo)
        {
            this.genericTypeField = gt;
            this.doubleField = d;
            this.nestedGenericEnumFiled = nge;
            this.nestedGenericObject = ngo;
        }
    }
}
