/*
 * Each test checks one NStorage helper that reading depends on, calling the library directly and
 * checking results with xUnit asserts. The helpers are StreamContainer's ownership of its
 * temporary file, how Result passes failure up to its parent, and the parsing of array dimension
 * parameters, member value lines and type names. The rest are TypeDescriptor naming and equality,
 * and the end check of the types block. The tests share no fields; ReadTypes is a helper that
 * turns text lines into a UTF-16 stream for ReadStructure.ReadTypes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NStorage;
using NStorage.Storers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules that reading rests on, and NStorage's helpers beside it.
    /// </summary>
    public class NStorageRulesTests
    {
        [Fact]
        public void StreamContainerDeletesOnlyItsOwnTemporaryFile()
        {
            StreamContainer own = new StreamContainer();
            // Reads the private field data by reflection to learn which file the parameterless
            // constructor created; if that field is renamed or is not a FileStream, this line
            // throws and the test fails.
            string name = ((FileStream)typeof(StreamContainer).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(own)).Name;
            Assert.True(File.Exists(name));
            // Closing a container that made its own temporary file must delete that file.
            own.Close();
            Assert.False(File.Exists(name));

            // A stream handed in by the caller is still readable after Close, so the container
            // does not close what it was given.
            MemoryStream handed = new MemoryStream(new byte[] { 1, 2 });
            new StreamContainer(handed).Close();
            Assert.True(handed.CanRead);
        }

        [Fact]
        public void ChildsWorseResultRisesToItsParent()
        {
            Result parent = new Result("parent");
            Result failed = new Result("failed");
            parent.AddChild(failed);
            // The child's value is set after AddChild and the parent still reports it, so the
            // parent's value follows its children's current values.
            failed.ResultValue = ResultType.Error;
            Assert.Equal(ResultType.Error, parent.ResultValue);

            // A further child left at its default value does not lower the parent from Error.
            parent.AddChild(new Result("succeeded"));
            Assert.Equal(ResultType.Error, parent.ResultValue);
        }

        [Fact]
        public void ArrayDimensionParsesRegularAndJaggedParameters()
        {
            ArrayDimension d;
            // Regular parameters give one length per rank, separated by colons: 3:4 means 3 × 4 =
            // 12 items.
            Assert.True(ArrayDimension.ParseParameters("3:4", ArrayType.Regular, 2, out d));
            Assert.Equal(new int[] { 3, 4 }, ((RegularArrayDimension)d).Lengths);
            Assert.Equal(12ul, d.CalculateTotalItemCount());
            // When a dimension has length 0, the first index from CreateIndexes is -1.
            Assert.Equal(-1, new RegularArrayDimension(new int[] { 0, 3 }).CreateIndexes()[0]);

            // Jagged form: the outer length 3, then each row's length inside angle brackets, with
            // NULL for a null row; 3 + 0 + 2 = 5 items, and ToParameters writes the same text
            // back.
            Assert.True(ArrayDimension.ParseParameters("3:<3:NULL:2>", ArrayType.Irregular, 2, out d));
            List<IrregularArrayDimension> rows = ((IrregularArrayDimension)d).Dimensions;
            Assert.Equal(3, rows[0].Length);
            Assert.Null(rows[1]);
            Assert.Equal(5ul, d.CalculateTotalItemCount());
            Assert.Equal("3:<3:NULL:2>", d.ToParameters());

            // Refused: a non-numeric length, and a row list with two entries where the outer
            // length says three.
            Assert.False(ArrayDimension.ParseParameters("3:x", ArrayType.Regular, 2, out d));
            Assert.False(ArrayDimension.ParseParameters("3:<3:2>", ArrayType.Irregular, 2, out d));

            // rows of one length are written as that length alone, rows that are all null one by one
            d = new IrregularArrayDimension(new double[][] { new double[2], new double[2], new double[2] }, typeof(double[][]));
            // Three rows of length 2 survive the round trip through ToParameters and count 3 × 2 =
            // 6 items.
            Assert.True(ArrayDimension.ParseParameters(d.ToParameters(), ArrayType.Irregular, 2, out d));
            Assert.Equal(6ul, d.CalculateTotalItemCount());
            // new double[2][] has two null rows; after the round trip the first row is still null.
            d = new IrregularArrayDimension(new double[2][], typeof(double[][]));
            Assert.True(ArrayDimension.ParseParameters(d.ToParameters(), ArrayType.Irregular, 2, out d));
            Assert.Null(((IrregularArrayDimension)d).Dimensions[0]);
        }

        [Fact]
        public void MemberValueLinesAreSplitIntoKindParametersAndValue()
        {
            NStorage.ValueType vt;
            string parameters, value;
            // LIST<3:4>= gives kind List, the text inside the angle brackets as parameters, and an
            // empty value.
            Assert.True(Utilities.IsMemberValueLine("LIST<3:4>=", out vt, out parameters, out value));
            Assert.Equal(NStorage.ValueType.List, vt);
            Assert.Equal("3:4", parameters);
            Assert.Equal("", value);

            // With no angle brackets, parameters come back null rather than empty, and NULL is
            // returned as plain value text.
            Assert.True(Utilities.IsMemberValueLine("REF=NULL", out vt, out parameters, out value));
            Assert.Equal(NStorage.ValueType.Reference, vt);
            Assert.Null(parameters);
            Assert.Equal("NULL", value);

            // Both are refused: NUMBER=1, and VALUE with an unclosed angle bracket.
            Assert.False(Utilities.IsMemberValueLine("NUMBER=1", out vt, out parameters, out value));
            Assert.False(Utilities.IsMemberValueLine("VALUE<5=", out vt, out parameters, out value));

            MemberType mt;
            string name, type;
            // A member string needs a name between the kind and the type, as in DATA
            // privateInt:Double; DATA:Int32 has none and is refused.
            Assert.False(Utilities.IsMemberString("DATA:Int32", out mt, out name, out type));
        }

        [Fact]
        public void TypeNamesAreSplitIntoGenericsAndArrays()
        {
            string generic, etype, indexes;
            string[] parameters;
            // Generic arguments are split only at top-level colons, so the nested List<Int32>
            // stays whole.
            Assert.True(Utilities.IsGenericType("System.Collections.Generic.Dictionary<String:List<Int32>>", out generic, out parameters));
            Assert.Equal("System.Collections.Generic.Dictionary", generic);
            Assert.Equal(new string[] { "String", "List<Int32>" }, parameters);
            Assert.False(Utilities.IsGenericType("Int32", out generic, out parameters));

            // The array suffix is split from the element type; brackets inside generic arguments,
            // as in List<Int32[]>, do not make the whole name an array.
            Assert.True(Utilities.ExtractArrayIndexes("Double[][]", out etype, out indexes));
            Assert.Equal("Double", etype);
            Assert.Equal("[][]", indexes);
            Assert.False(Utilities.ExtractArrayIndexes("List<Int32[]>", out etype, out indexes));

            int rank;
            ArrayType at;
            // [,] is one bracket pair with a comma, rank 2 regular; [][][] is three pairs, rank 3
            // jagged; anything other than commas inside brackets fails.
            Assert.True(Utilities.GetArrayType("[,]", out rank, out at));
            Assert.Equal(2, rank);
            Assert.Equal(ArrayType.Regular, at);
            Assert.True(Utilities.GetArrayType("[][][]", out rank, out at));
            Assert.Equal(3, rank);
            Assert.Equal(ArrayType.Irregular, at);
            Assert.False(Utilities.GetArrayType("[x]", out rank, out at));
        }

        [Fact]
        public void TypeDescriptorsNameGenericNestedAndArrayTypes()
        {
            // Generic arguments are written in angle brackets with short names such as Int32.
            Assert.Equal("System.Collections.Generic.List<Int32>", TypeDescriptor.CreateTypeDescriptor(typeof(List<int>)).FullName);
            Assert.Equal("TestClasses.Nested.NestedEnum", TypeDescriptor.CreateTypeDescriptor(typeof(TestClasses.Nested.NestedEnum)).FullName);
            Assert.Equal("Double[][]", TypeDescriptor.CreateTypeDescriptor(typeof(double[][])).FullName);
            Assert.Equal("Double[,]", TypeDescriptor.CreateTypeDescriptor(typeof(double[,])).FullName);
            // A type nested in a System class is written with a dot and without the System prefix,
            // unlike the runtime's System.Environment+SpecialFolder.
            Assert.Equal("Environment.SpecialFolder", TypeDescriptor.CreateTypeDescriptor(typeof(Environment.SpecialFolder)).FullName);

            // Two descriptors built separately for the same type are equal in a HashSet, so
            // descriptors compare by value, not by reference.
            HashSet<TypeDescriptor> set = new HashSet<TypeDescriptor>();
            set.Add(TypeDescriptor.CreateTypeDescriptor(typeof(List<int>)));
            Assert.False(set.Add(TypeDescriptor.CreateTypeDescriptor(typeof(List<int>))));
        }

        [Fact]
        public void TypesBlockReadsOnlyUpToItsOwnEnd()
        {
            // Reading succeeds only when the block's own end line is reached; running out of
            // lines, or meeting the start of the next block, counts as failure.
            Assert.True(ReadTypes("[BLOCK:TYPES]", "[BLOCKEND:TYPES]"));
            Assert.False(ReadTypes("[BLOCK:TYPES]"));
            Assert.False(ReadTypes("[BLOCK:TYPES]", "[BLOCK:OBJECTS]"));
        }

        static bool ReadTypes(params string[] lines)
        {
            // The lines are encoded as UTF-16 and read back with the same encoding, so ReadTypes
            // sees them exactly as written.
            byte[] text = System.Text.Encoding.Unicode.GetBytes(string.Join("\r\n", lines));
            return new ReadStructure(null).ReadTypes(new StreamReader(new MemoryStream(text), System.Text.Encoding.Unicode));
        }
    }
}
