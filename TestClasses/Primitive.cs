/*
 * Primitive holds a private int and double behind read-only properties. Primitives derives from it
 * and adds a private enum, so its state spans two class levels.
 */
namespace TestClasses
{
    public class Primitive
    {
        private int privateInt;
        private double privateDouble;

        public Primitive() {}
        public Primitive(int i, double d) {
            privateInt = i;
            privateDouble = d;
        }

        public int PrivateInt { get { return privateInt; } }
        public double PrivateDouble { get { return privateDouble; } }
    }

    public class Primitives : Primitive
    {
        private Enumerated privateEnum;

        public Primitives() { }
        public Primitives(int i, double d, Enumerated pe) : base(i, d)
        {
            privateEnum = pe;
        }

        public Enumerated PrivateEnum { get { return privateEnum; } }
    }
}
