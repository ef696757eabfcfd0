/*
 * Defines plain value-holding classes and General, a wide class built on BaseGeneral. General
 * gathers strings, enums, streams, arrays, lists, a dictionary and two containers. Its constructor
 * passes the first seven arguments to BaseGeneral and stores the rest. Fields with null
 * initializers that are never assigned stay null. Container1 and Container2 each keep one private
 * object reference with no accessor, and General fills both from the same argument, so that object
 * is referenced twice.
 */
using System;
using System.Collections.Generic;

namespace TestClasses
{
    public class Simple
    {
        protected int intValue;
        protected string strValue;
        protected double doubleValue;

        public Simple() {}
        public Simple(int i, string str, double d) {
            intValue = i;
            strValue = str;
            doubleValue = d;
        }

        public int IntValue { get { return intValue; } }
        public string StrValue { get { return strValue; } }
        public double DoubleValue { get { return doubleValue; } }
    }

    // wrote it to check that shared references work
    // it's not allowed to assign containing class instance to one of its fields
    // so, I just created additional simple derived class, that references it's parent
    public class SimpleDescendant : Simple
    {
        protected Enumerated enumValue;

        public SimpleDescendant(int i, string str, double d, Enumerated e) : base(i, str, d)
        {
            enumValue = e;
        }
        public Enumerated EnumValue { get { return enumValue; } }
        public SimpleDescendant() { }
    }

    public class BaseGeneral
    {
        private int privateInt;
        private object privateObject;
        protected int intValue;
        protected string strValue;
        protected double doubleValue;
        /// <summary>
        /// No constructor sets nullSimple or nullString, so they stay null unless a derived class
        /// uses the protected setters.
        /// </summary>
        private Simple nullSimple = null;
        private DateTime aDate;
        private string nullString;

        public BaseGeneral() {}
        public BaseGeneral(int pi, object po, int i, string str, double d, int nf, DateTime ad ) 
        {
            privateInt = pi;
            privateObject = po;
            intValue = i;
            strValue = str;
            doubleValue = d;
            // NoField is an auto-property with no declared field and is set from nf. NoField2 is
            // never assigned and stays 0.
            NoField = nf;
            aDate = ad;
        }

        public int NoField { get; set; }
        public int NoField2 { get; set;  }

        public int PrivateInt { get { return privateInt;  } }
        public object PrivateObj { get { return privateObject; } }
        public int IntValue { get { return intValue; } }
        public string StrValue { get { return strValue; } }
        public double DoubleValue { get { return doubleValue; } }

        public Simple NullSimple { get { return nullSimple; } protected set { nullSimple = value; } }
        public string NullString { get { return nullString; } protected set { nullString = value; } }
    }

    public class Container1
    {
        private object reference1;
        public Container1() { }
        /// <summary>
        /// reference1 is private and has no getter, so it is reachable only through the object's
        /// fields.
        /// </summary>
        public Container1(object ref1) { reference1 = ref1; }
    }

    public class Container2
    {
        private object reference2;
        public Container2() { }
        public Container2(object ref2) { reference2 = ref2; }
    }

    public class General : BaseGeneral
    {
        protected string multiLine;
        protected GeneralEnum enumValue;

        /// <summary>
        /// The constructor does not assign the fields initialized to null here. zeroStream, fstream
        /// and the remaining arrays, lists and dictionary come from arguments.
        /// </summary>
        protected System.IO.MemoryStream nullStream = null;
        protected System.IO.MemoryStream zeroStream;
        protected System.IO.FileStream fstream;

        protected byte[] nullBytes = null;

        protected double[,] regularDoubles;
        protected byte[][] nullIrregular = null;
        protected double[][][] irregularDoubles;

        protected DateTime[] nullDates = null;
        protected DateTime[,] regularDates;

        protected Object[,] regularObjects;
        protected Object[][] nullIrregularObjects = null;
        protected Object[][][] irregularObjects;

        // enumerated values are not wrote along with the class information
        // they does not created like other containers
        // that's why I decided to use these arrays to check up that enums are saved and loaded correctly
        protected Enumerated[,] nullRegularEnums = null;
        protected Enumerated[][] irregularEnums;

        protected List<double> nullPrimitiveList = null;
        protected List<int> intList;
        protected List<string> nullStringList = null;
        protected List<string> stringList;

        protected Dictionary<string, Object> strDictionary;

        protected Container1 container1;
        protected Container2 container2;

        public General() {}
        public General(int pi, object po, int i, string str, double d, int nf, DateTime ad, string m1, GeneralEnum e, System.IO.FileStream fs, System.IO.MemoryStream zero, double[,] rm, double[][][] im, DateTime[,] rd, Object[,] ro, Object[][][] io, Enumerated[][] ie, List<int> il, List<string> sl, Dictionary<string, Object> sdic, Object refObject) 
            : base(pi, po, i, str, d, nf, ad)
        {
            // Joins m1 three times with two Environment.NewLine separators, so m1 = "x" gives x,
            // newline, x, newline, x.
            multiLine = m1 + Environment.NewLine + m1 + Environment.NewLine + m1;
            enumValue = e;
            fstream = fs;
            zeroStream = zero;

            regularDoubles = rm;
            irregularDoubles = im;

            regularDates = rd;

            regularObjects = ro;
            irregularObjects = io;

            irregularEnums = ie;
            intList = il;
            stringList = sl;
            strDictionary = sdic;

            // Both containers get the same refObject, so after construction one object sits behind
            // two distinct holders.
            container1 = new Container1(refObject);
            container2 = new Container2(refObject);
        }

        public GeneralEnum EnumValue { get { return enumValue; } }
        /// <summary>
        /// The stream is returned as stored, at whatever position it currently has.
        /// </summary>
        public System.IO.FileStream Stream { get { return fstream; } }
    }
}
