/*
 * Reads NODF files through FileSerializer from start to finish, both sample files and small files
 * written on the fly, and compares the rebuilt root with the graphs that DataProvider creates.
 * Read loads TestClasses, prepares the file and deserializes it; TempNodf writes a one-object file
 * in UTF-16. AssertSameGraph walks both graphs by reflection and records each visited object in a
 * map keyed by identity through ReferenceComparer, so shared references are checked and cycles
 * end. Temperature, its storer and its registration let one test plug a custom storer into the
 * global TypeRepository.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using NStorage;
using NStorage.Storers;
using TestClasses;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Reads NODF files through FileSerializer as NStorage Reader does.
    /// </summary>
    public class ReadingTests
    {
        /// <summary>
        /// PrepareDeserialization must succeed before Deserialize is called; done is handed back
        /// unchecked because a file with faults can still be read through.
        /// </summary>
        static FileSerializer Read(string path, out bool done)
        {
            // the reader loads the sample types by name before reading
            Assembly.Load("TestClasses");

            FileSerializer s = new FileSerializer(FormatAttributes.DefaultFormat, path);
            Assert.True(s.PrepareDeserialization());
            done = s.Deserialize();
            return s;
        }

        static string TestData(string name)
        {
            // Sample files are looked up under TestData next to the test assembly, so they must be
            // copied to the output folder.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", name);
        }

        [Theory]
        [InlineData("Primitive.txt", "CreatePrimitive")]
        [InlineData("Nested.txt", "CreateNestedTypes")]
        [InlineData("ObjectTypes.txt", "CreateObject")]
        [InlineData("PrimitiveNullables.txt", "CreatePrimitiveNullables")]
        [InlineData("General.txt", "CreateGeneral")]
        public void TestDataFileReadsAsWhatDataProviderCreates(string file, string create)
        {
            // The factory is looked up by name and called with no arguments, so each listed method
            // must be public, static and parameterless on DataProvider.
            object expected = typeof(DataProvider).GetMethod(create).Invoke(null, null);

            bool done;
            FileSerializer s = Read(TestData(file), out done);

            Assert.True(done);
            // A clean read returns null from GetErrorInformation, not an empty list.
            Assert.Null(s.GetErrorInformation());
            // The identity comparer stops two equal but distinct objects from being taken for one.
            AssertSameGraph(expected, s.Root, new Dictionary<object, object>(new ReferenceComparer()));
        }

        [Fact]
        public void FaultsAreReportedAndTheRestOfTheGraphIsBuilt()
        {
            bool done;
            FileSerializer s = Read(TestData("Faults.txt"), out done);

            Assert.True(done);
            string errors = BaseObjectDataItem.PrintList(s.GetErrorInformation());
            // The errors name the unknown type, the missing field, an ArgumentException and the
            // value 'Seven', yet done stays true.
            Assert.Contains("Type not found: TestClasses.Unknown", errors);
            Assert.Contains("FIELD NOT FOUND: DATA missingField", errors);
            Assert.Contains("ArgumentException", errors);
            Assert.Contains("'Seven'", errors);

            // The root is still built, and the members that read without error hold their values.
            Primitives root = Assert.IsType<Primitives>(s.Root);
            Assert.Equal(7, root.PrivateInt);
            Assert.Equal(7.5, root.PrivateDouble);
            Assert.Equal(Enumerated.Zero, root.PrivateEnum);

            // A Double value read into the int field privateInt is reported as an
            // ArgumentException rather than converted.
            string path = TempNodf("TestClasses.Primitive", "DATA privateInt:Double", "/", "VALUE=7.5", "\\");
            s = Read(path, out done);
            File.Delete(path);
            Assert.Contains("EXCEPTION: System.ArgumentException", BaseObjectDataItem.PrintList(s.GetErrorInformation()));
        }

        [Fact]
        public void FileThatIsNotNodfIsClosedAgain()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "text", Encoding.Unicode);
            // Opening the file with FileShare.None works only if the serializer released its
            // handle after refusing the format; a handle still open would make this throw.
            Assert.False(new FileSerializer(FormatAttributes.DefaultFormat, path).PrepareDeserialization());
            new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            File.Delete(path);
        }

        [Fact]
        public void DataProviderCreatesMappedContainersSideBySide()
        {
            // Each call must map its own zero file, so two containers can exist at once.
            MMFContainer first = DataProvider.CreateMMFContainer();
            Assert.NotSame(first.ZeroFile, DataProvider.CreateMMFContainer().ZeroFile);
        }

        [Fact]
        public void RegisteredStorerRebuildsTheObjectThroughToObject()
        {
            // SetStorer changes the global repository, so the registration stays in effect for
            // later tests in the same process.
            TypeRepository.Global.SetStorer(new TemperatureStorerReg());
            // The member name celsius matches the storer's field, not a field of Temperature;
            // ToObject turns 20 into 20 + 273.15 = 293.15 kelvin.
            string path = TempNodf("Tests.Temperature", "DATA celsius:Double", "/", "VALUE=20", "\\");

            bool done;
            FileSerializer s = Read(path, out done);
            File.Delete(path);

            Assert.True(done);
            // Compared to 6 decimal places because 20 + 273.15 is not exact in binary floating
            // point.
            Assert.Equal(293.15, Assert.IsType<Temperature>(s.Root).Kelvin, 6);
        }

        /// <summary>
        /// Writes a NODF file whose one object, the root, holds the given member lines.
        /// </summary>
        static string TempNodf(string root, params string[] members)
        {
            string path = Path.GetTempFileName();
            // The information block says Types=2 and Objects=1; the member lines are joined into
            // the object body between braces, and the final empty entry makes the text end with a
            // line break.
            File.WriteAllText(path, string.Join("\r\n", new string[] {
                "[BLOCK:FORMAT]", "Format=NODF", "Version=1.0", "[BLOCKEND:FORMAT]",
                "[BLOCK:INFORMATION]", "Root=" + root, "Types=2", "Objects=1", "[BLOCKEND:INFORMATION]",
                "[BLOCK:OBJECTS]", "OBJECT~0:" + root, "{", string.Join("\r\n", members), "}",
                "[BLOCKEND:OBJECTS]", "" }), Encoding.Unicode);
            return path;
        }

        /// <summary>
        /// Compares two graphs field by field: values by Equals, streams by their bytes and position,
        /// and an object met twice in the expected graph must be one object in the actual graph too.
        /// A Dictionary is left out: its internals are the runtime's, and the files do not hold it.
        /// </summary>
        static void AssertSameGraph(object expected, object actual, Dictionary<object, object> seen)
        {
            if (expected == null)
            {
                Assert.Null(actual);
                return;
            }
            Assert.NotNull(actual);
            Type t = expected.GetType();
            Assert.Equal(t, actual.GetType());

            // Value types and strings are compared with Equals and never stored in seen, since
            // each GetValue boxes a new copy that has no stable identity.
            if (t.IsValueType || t == typeof(string))
            {
                Assert.Equal(expected, actual);
                return;
            }

            object known;
            // An object seen before must map to the same actual object; this checks shared
            // references and ends cycles.
            if (seen.TryGetValue(expected, out known))
            {
                Assert.Same(known, actual);
                return;
            }
            // Recorded before descending, so a path that leads back to this object stops at the
            // check above.
            seen.Add(expected, actual);

            Stream stream = expected as Stream;
            if (stream != null)
            {
                // Positions are compared first, then every byte from the start; Bytes puts the
                // position back, so both streams are left as they were found.
                Assert.Equal(stream.Position, ((Stream)actual).Position);
                Assert.Equal(Bytes(stream), Bytes((Stream)actual));
                return;
            }

            Array array = expected as Array;
            if (array != null)
            {
                Array other = (Array)actual;
                Assert.Equal(array.Rank, other.Rank);
                // With equal rank and equal lengths in every dimension, both enumerations yield
                // the same number of items in the same order, so the loop below misses nothing.
                for (int d = 0; d < array.Rank; d++)
                {
                    Assert.Equal(array.GetLength(d), other.GetLength(d));
                }
                IEnumerator e = array.GetEnumerator(), a = other.GetEnumerator();
                while (e.MoveNext() && a.MoveNext())
                {
                    AssertSameGraph(e.Current, a.Current, seen);
                }
                return;
            }

            // Walks each class from the runtime type up to, but not including, object;
            // DeclaredOnly reaches the private fields of base classes and visits each field once.
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
            {
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                    {
                        continue;
                    }
                    AssertSameGraph(f.GetValue(expected), f.GetValue(actual), seen);
                }
            }
        }

        static byte[] Bytes(Stream s)
        {
            // Rewinds to copy the whole stream, then restores the position; the stream must
            // support seeking.
            long position = s.Position;
            MemoryStream copy = new MemoryStream();
            s.Position = 0;
            s.CopyTo(copy);
            s.Position = position;
            return copy.ToArray();
        }

        class ReferenceComparer : IEqualityComparer<object>
        {
            /// <summary>
            /// new hides the static object.Equals(object, object) that the class inherits; this
            /// method implements the interface with identity equality.
            /// </summary>
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object o)
            {
                // Identity hash that ignores any GetHashCode override, so it agrees with
                // ReferenceEquals.
                return RuntimeHelpers.GetHashCode(o);
            }
        }
    }

    public class Temperature
    {
        /// <summary>
        /// internal so TemperatureStorer can set it directly; Kelvin has no setter.
        /// </summary>
        internal double kelvin;

        public double Kelvin { get { return kelvin; } }
    }

    public class TemperatureStorer : Storer
    {
        /// <summary>
        /// The storer holds the value in Celsius; this field is the member that the file's celsius
        /// line fills.
        /// </summary>
        double celsius;

        protected override void FromObject(object wrapped)
        {
            // Kelvin to Celsius, for example 293.15 − 273.15 = 20.
            celsius = ((Temperature)wrapped).kelvin - 273.15;
        }

        /// <summary>
        /// Writes into the object passed by ref in place; that object must already be a Temperature
        /// or the cast throws.
        /// </summary>
        public override void ToObject(ref object wrapped)
        {
            ((Temperature)wrapped).kelvin = celsius + 273.15;
        }
    }

    public class TemperatureStorerReg : StorerReg
    {
        /// <summary>
        /// The registration pairs Temperature with TemperatureStorer, the class that holds its
        /// data.
        /// </summary>
        protected override Type GetStoredClass()
        {
            return typeof(Temperature);
        }

        protected override Type GetDataClass()
        {
            return typeof(TemperatureStorer);
        }
    }
}
