/*
 * Supplies ready-made instances of the test classes, each built from fixed values. CreateGeneral
 * reuses CreateIrregular3DPrimitive and CreateIrregular3DStructured. CreateNestedTypes and
 * CreateNestedGenerics build their inner objects through CreateNestedClass and
 * CreateNestedGenericClass. CreateGeneral and CreateStreamContainer open a file relative to the
 * current directory and hand the open stream to the returned object, which then holds it.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.IO.MemoryMappedFiles;

using NStorage;

namespace TestClasses
{
    public static class DataProvider
    {
        public static FormatAttributes CreateVersionAttributes()
        {
            return new FormatAttributes("TEST", "1.0");
        }
        public static Primitives CreatePrimitive()
        {
            return new Primitives(1, 2.2, Enumerated.Three);
        }
        public static ObjectTypes CreateObject()
        {
            Primitive pc = new Primitive(5, 5.55);
            // A 2×3 object matrix mixing a boxed int, an enum, a string, a Primitives, a boxed
            // double and a null cell.
            object[,] ro1 = new object[,] {{1, Enumerated.Two, "tree"}, {new Primitives(2, 2.1, Enumerated.Three), 2.2, null}};
            // Four rows: a filled row, a null row, a row ending in null, and a zero-length row, so
            // both null and empty rows appear.
            object[][] io1 = new object[][]{new object[] { 1, Enumerated.Two, "tree" }, null, new object[] { new Primitives(2, 2.1, Enumerated.Three ) , 2.2, null}, new object[0]};
            return new ObjectTypes(1, Enumerated.Two, "str3", new DateTime(2010, 4, 4), pc , ro1, io1);
        }
        public static Structured CreateStructured()
        {
            string ps = "string 1";
            DateTime pd = new DateTime(2012, 1, 1);
            object x1 = "str123";
            object x2 = new Primitive(1, 2.2);
            Struct st = new Struct(1.1, "22", Enumerated.Three, x1, x2);
            Primitive pc = new Primitive(-1, -2.2);
            Primitives pt = new Primitives(1, 2.2, Enumerated.Three);

            string ps1 = "string 2";
            DateTime pd1 = new DateTime(2012, 2, 2);
            Primitive pc1 = new Primitive(2, 1.1);
            Primitives pt1 = new Primitives(3, 2.2, Enumerated.One);

            return new Structured(ps, pd, st, pc, pt, ps1, pd1, pc1, pt1);
        }
        public static PrimitiveNullables CreatePrimitiveNullables()
        {
            return new PrimitiveNullables(1.1, new DateTime(2012, 02, 02), Enumerated.Three);
        }
        public static ArrayNullables CreateArrayNullables()
        {
            // Both nullable matrices contain null cells. The jagged Enumerated? array has a null
            // middle row between rows of 3 and 2 elements.
            double?[,] ndm = new double?[,] {{1.1, null, 1.3 }, {2.1 , 2.2 , null}};
            DateTime?[,] ddm = new DateTime?[,] {{new DateTime(2012, 1, 1), null, new DateTime(2012, 1, 3) }, {new DateTime(2012, 2, 1), new DateTime(2012, 2, 2), null}};
            Enumerated?[][] iem = new Enumerated?[][] {new Enumerated?[]{Enumerated.One, null, Enumerated.Three}, null, new Enumerated?[]{Enumerated.One, Enumerated.Two}};
            return new ArrayNullables(ndm, ddm, iem);
        }

        public static InterfaceContainer CreateInterfaces()
        {
            Implementation1 Impl1 = new Implementation1(1, 2.0, "str3");
            Implementation2 Impl2 = new Implementation2(4, "str5");
            return new InterfaceContainer(Impl1, Impl2);
        }

        public static double[][][] CreateIrregular3DPrimitive()
        {
            // The inner counts are 3, 1 and 4, then a null entry at index 3, then 4. The last
            // entry ends with two null rows.
            return new double[5][][] { 
                                    new double[][] {new double[] {1.11, 1.12, 1.13}, new double[] {1.21, 1.22}, new double[] {1.31, 1.32, 1.33}}, 
                                    new double[][] {new double[] {2.11,2.12}},
                                    new double[][] {new double[] {3.11}, new double[] {3.21, 3.22}, new double[] {3.31, 3.32, 3.33}, new Double[] {3.41, 3.42, 3.43, 3.44}},
                                    null,
                                    new double[][] {new double[] {5.11}, new double[] {5.21, 5.22}, null, null}
            
            };
        }

        public static object[][][] CreateIrregular3DStructured()
        {
            // Four outer entries, with index 2 null. The cells mix strings, nulls and DateTime
            // values in year 1, and the last entry ends with two null rows.
            return new object[4][][] { 
                                    new object[][] {new object[] {"1.11", null, "1.13"}, new object[] {new DateTime(1, 2, 1), new DateTime(1, 2, 2)}, new object[] {null, null, null}}, 
                                    new object[][] {new object[] {"2.11","2.12"}},
                                    null,
                                    new object[][] {new object[] {"4.11"}, new object[] {"4.21", "4.22"}, null, null}
            };
        }

        public static General CreateGeneral()
        {
            string fname = @"_stream.txt"; // this file must exist in project directory
            // FileShare.Read lets this call and CreateStreamContainer keep the file open for
            // reading at the same time. The stream is not closed here, because General keeps it.
            FileStream fs = File.Open(fname, FileMode.Open, FileAccess.Read, FileShare.Read);
            // The offset is set before the stream is handed over, so the receiver gets it at
            // position 123 rather than at its start.
            fs.Position = 123;

            MemoryStream emptyStream = new MemoryStream();

            DateTime dt = new DateTime(2012, 12, 12);
            double[,] reg2D = new double[,] { { 1.1, 1.2, 1.3, 1.4 }, { 2.1, 2.2, 2.3, 2.4 }, { 3.1, 3.2, 3.3, 3.4 } };
            double[][][] irr3D = CreateIrregular3DPrimitive();
            // new DateTime(long) takes ticks, so these values are instants only a few ticks after
            // the year-1 origin.
            DateTime[,] dt2D = new DateTime[,] { { new DateTime(11), new DateTime(12), new DateTime(13) }, { new DateTime(21), new DateTime(22), new DateTime(23)} };
            Object[,] str2D = new Object[,] { { "string", null }, { null, new DateTime(22) }, { new Simple(1, "2", 3.3), new DateTime(32) } };
            object[][][] irrStr = CreateIrregular3DStructured();
            Enumerated[][] irregularE = new Enumerated[][] { new Enumerated[] { Enumerated.One , Enumerated.Two }, null, new Enumerated[] { Enumerated.One, Enumerated.Two, Enumerated.Last } };
            List<int> intList = new List<int>(new int[] { 1, 2, 3 });
            List<string> strList = new List<string>(new string[] { "string1", "string2", null, "string4" });
            // The dictionary holds a null value under key2, and strList holds a null element.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("key1", "str1");
            dict.Add("key2", null);
            dict.Add("key3", "str3");

            // r goes in as General's last argument, which wraps it in both Container1 and
            // Container2, so one Simple is reachable twice. sd becomes the base class's private
            // object.
            Simple r = new Simple(111, "222", 3.33);
            SimpleDescendant sd = new SimpleDescendant(11, "simple", 1.1, Enumerated.Two);
            // one reference to SimpleDescendant and two references to another simple class
            return new General(1, sd, 2, "str value", 9.87654321, 3, dt, "this is one line", GeneralEnum.geOneValue, fs, emptyStream, reg2D, irr3D, dt2D, str2D, irrStr, irregularE, intList, strList, dict, r);
        }

        public static StreamContainer CreateStreamContainer()
        {
            string fname = @"_stream.txt"; // this file must exist in project directory
            // Same file and offset as CreateGeneral; the returned container keeps the open stream.
            FileStream fs = File.Open(fname, FileMode.Open, FileAccess.Read, FileShare.Read);
            fs.Position = 123;

            return new StreamContainer(fs);
        }

        public static MMFContainer CreateMMFContainer()
        {
            long length = 1024 * 1024;
            // A Guid in the map name keeps each call's mapping distinct, so repeated calls do not
            // collide on an existing name.
            MemoryMappedFile file = MemoryMappedFile.CreateNew("testMap" + Guid.NewGuid(), length);
            Stream mmfStream = file.CreateViewStream(0, length);
            mmfStream.Position = 0;
            for (long i = 0; i < length; i++)
            {
                // The cast wraps modulo 256: i = 0 gives 1, i = 254 gives 255 and i = 255 gives 0.
                // The pattern repeats across the whole 1 MiB view.
                byte b = (byte)(1 + i);
                mmfStream.WriteByte(b);
            }
            // Disposing the view stream leaves the mapped file and its written bytes open;
            // MMFContainer receives the file.
            mmfStream.Dispose();

            return new MMFContainer(file);
        }

        public static Nested.NestedClass CreateNestedClass(int enumord)
        {
            // The int is cast straight to NestedEnum with no range check, and the same number goes
            // into the name text; 3 gives "Nested Class Object #3".
            return new Nested.NestedClass("Nested Class Object #" + enumord.ToString(),
                (Nested.NestedEnum)enumord);
        }

        public static Nested CreateNestedTypes()
        {
            Nested.NestedClass nc = CreateNestedClass(3);
            Nested.NestedEnum[] ea = new Nested.NestedEnum[] {Nested.NestedEnum.neFive, Nested.NestedEnum.neFour };
            Nested.NestedClass[] nca = new Nested.NestedClass[] { CreateNestedClass(2), CreateNestedClass(1) };

            return new Nested(2.2, Nested.NestedEnum.neTwo, nc, ea, nca);
        }

        public static NestedGenerics<T>.NestedGenericClass CreateNestedGenericClass<T>()
        {
            return new NestedGenerics<T>.NestedGenericClass(
                "Nested Class Object", NestedGenerics<T>.NestedGenericEnum.ngeFive);
        }

        public static NestedGenerics<T> CreateNestedGenerics<T>(T value)
        {
            NestedGenerics<T>.NestedGenericClass nc = CreateNestedGenericClass<T>();

            return new NestedGenerics<T>(value, 2.2, NestedGenerics<T>.NestedGenericEnum.ngeFour, nc);
        }

    }
}
