/*
 * Builds container objects that hold two-dimensional arrays, streams, memory-mapped files and
 * interface implementations, each exposed through get-only properties. The parameterized
 * constructors fill the fields, while the parameterless ones leave most fields null. Some fields,
 * such as those behind NullStream and NullFile, are never assigned and always read as null.
 * Irregular2DObject supplies a jagged object array with fixed row lengths and a few filled cells.
 * InterfaceContainer stores its two implementations as IInterface and casts them back on read.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace TestClasses
{
    public class Irregular2DObject
      : Irregular2D
    {
        protected object[][] data;

        /// <summary>
        /// Row lengths depend only on the row index: rows 0 to 2 get three cells, row 3 gets four,
        /// and rows from 4 on stay null. For m = 6 the rows are 3, 3, 3, 4, null, null. The three
        /// assignments at the end index rows 0 and 1, so m must be at least 2 or an
        /// IndexOutOfRangeException is thrown. Cells that are not assigned stay null.
        /// </summary>
        protected override void CreateArray(int m)
        {
            Random r = new Random();
            this.data = new object[m][];
            for (int i = 0; i < m; i++)
            {
                int nc = -1;
                switch (i)
                {
                    case 0:
                    case 1:
                        nc = 3;
                        break;
                    case 2:
                        nc = 3;
                        break;
                    case 3:
                        nc = 4;
                        break;
                    default:
                        nc = -1;
                        break;
                }
                if (nc >= 0)
                {
                    data[i] = new object[nc];
                }
            }
            data[0][1] = "data[0,1]";
            data[1][0] = new Primitive(1, 0);
            data[1][1] = new DateTime(2012, 1, 1);
        }

        public Irregular2DObject(int m)
          : base(m)
        {
        }

        public Irregular2DObject()
            : base()
        {
        }

        public object[][] Data { get { return data; } }
    }

    public class ArraysData
    {
        protected Regular2DDouble regularDoubles;
        protected Regular2DString regularStrings;
        protected Regular2DDate regularDates;
        protected Regular2DObject regularObjects;

        protected Irregular2DDouble irregularDoubles;
        protected Irregular2DString irregularStrings;
        protected Irregular2DDate irregularDates;
        protected Irregular2DObject irregularObjects;

        /// <summary>
        /// These two fields use field initializers, so both constructors get these instances built
        /// with the parameterless constructors. The eight typed fields stay null unless the (m, n)
        /// constructor runs.
        /// </summary>
        protected Regular2DObject nullRegularObjects
          = new Regular2DObject();
        protected Irregular2DObject nullIrregularObjects
          = new Irregular2DObject();

        public ArraysData()
        {
        }

        /// <summary>
        /// The regular arrays are given both m and n, while the irregular ones take only the row
        /// count m.
        /// </summary>
        public ArraysData(int m, int n)
        {
            regularDoubles = new Regular2DDouble(m, n);
            regularStrings = new Regular2DString(m, n);
            regularDates = new Regular2DDate(m, n);
            regularObjects = new Regular2DObject(m, n);

            irregularDoubles = new Irregular2DDouble(m);
            irregularStrings = new Irregular2DString(m);
            irregularDates = new Irregular2DDate(m);
            irregularObjects = new Irregular2DObject(m);
        }

        public Regular2DObject NullRegularObjects
        {
            get { return nullRegularObjects; }
        }

        public Irregular2DObject NullIrregularObjects
        {
            get { return nullIrregularObjects; }
        }

        public Regular2DDouble RegularDoubles
        {
            get { return regularDoubles; }
        }

        public Regular2DString RegularStrings
        {
            get { return regularStrings; }
        }

        public Regular2DDate RegularDates
        {
            get { return regularDates; }
        }

        public Regular2DObject RegularObjects
        {
            get { return regularObjects; }
        }

        public Irregular2DDouble IrregularDoubles
        {
            get { return irregularDoubles; }
        }

        public Irregular2DString IrregularStrings
        {
            get { return irregularStrings; }
        }

        public Irregular2DDate IrregularDates
        {
            get { return irregularDates; }
        }

        public Irregular2DObject IrregularObjects
        {
            get { return irregularObjects; }
        }
    }

    public class StreamContainer
    {
        /// <summary>
        /// nullStream is never assigned, so NullStream always returns null. zeroStream is an empty
        /// MemoryStream only after the FileStream constructor runs.
        /// </summary>
        protected MemoryStream nullStream;
        protected MemoryStream zeroStream;
        protected FileStream fileStream;

        public StreamContainer()
        {
        }

        public StreamContainer(FileStream fs)
        {
            zeroStream = new MemoryStream();
            fileStream = fs;
        }

        public Stream NullStream { get { return nullStream; } }
        public Stream ZeroStream { get { return zeroStream; } }
        public Stream FileStream
        {
            get { return fileStream; }
        }
    }

    public class MMFContainer
    {
        protected MemoryMappedFile nullFile;
        protected MemoryMappedFile zeroFile;
        protected MemoryMappedFile mmFile;

        public MMFContainer()
        {
        }

        public MMFContainer(MemoryMappedFile f)
        {
            // CreateNew throws if a map with the same name already exists, so a fresh GUID is
            // appended to keep the name unique per instance. The map has a capacity of 256 bytes.
            zeroFile = MemoryMappedFile.CreateNew("zeroMap" + Guid.NewGuid(), 256);
            mmFile = f;
        }

        public MemoryMappedFile NullFile { get { return nullFile; } }
        public MemoryMappedFile ZeroFile { get { return zeroFile; } }
        public MemoryMappedFile DataFile
        {
            get { return mmFile; }
        }
    }

    public class Implementation1 : IInterface
    {
        protected int intValue;
        double doubleValue;
        string stringValue;

        public Implementation1()
        {
        }

        public Implementation1(int i, double d, string s)
        {
            this.intValue = i;
            this.doubleValue = d;
            this.stringValue = s;
        }

        public int IntValue { get { return intValue; }
            set { intValue = value; }
        }
        /// <summary>
        /// This property has no setter, so the double is fixed by the constructor and stays 0.0
        /// after the parameterless one.
        /// </summary>
        public double DoubleValue { get { return doubleValue; } }
        public string StringValue { get { return stringValue; }
            set { stringValue = value; }
        }
    }

    public class Implementation2 : IInterface
    {
        protected int intValue;
        string stringValue;

        public Implementation2()
        {
        }

        public Implementation2(int i, string s)
        {
            this.intValue = i;
            this.stringValue = s;
        }

        public int IntValue { get { return intValue; }
            set { intValue = value; }
        }
        /// <summary>
        /// The value is derived from intValue instead of being stored, so this read-only double
        /// always follows IntValue: after IntValue = 7 it returns 7.0.
        /// </summary>
        public double DoubleValue { get { return (double)intValue; } }
        public string StringValue { get { return stringValue; }
            set { stringValue = value; }
        }
    }

    public class InterfaceContainer
    {
        protected IInterface interfaceData1;
        protected IInterface interfaceData2;

        public InterfaceContainer()
        {
        }

        public InterfaceContainer(Implementation1 i1, Implementation2 i2)
        {
            this.interfaceData1 = i1;
            this.interfaceData2 = i2;
        }

        /// <summary>
        /// The fields are typed as IInterface, so each getter casts back with as. The constructor
        /// only accepts the matching concrete type, so the result is the stored object, or null
        /// when the parameterless constructor was used or null was passed.
        /// </summary>
        public Implementation1 InterfaceData1 { get {
            return interfaceData1 as Implementation1; } }
        public Implementation2 InterfaceData2 { get {
            return interfaceData2 as Implementation2; } }
    }
}
