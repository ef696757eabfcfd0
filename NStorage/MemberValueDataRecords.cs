/*
 * Member values are turned into line-oriented text: a reference becomes its ID or NULL, an array
 * is flattened into lines of space-separated items, and a stream is copied after a length:position
 * parameter. Each class overrides GetFormatID for its tag and WriteValue for its body, and some
 * override GetParameters. The array classes share one traversal and differ only in the tag and in
 * how one element becomes text. That traversal is chosen by the ArrayType given to the
 * constructor, and the ArrayDimension object steps the indexes.
 */
namespace NStorage {
    using System;
    using System.IO;

    public class MemberValueDataReference:MemberValueDataRecord {
        protected ID64 id;

        protected override string GetFormatID() {
            return "REF";
        }

        protected override void WriteValue(StreamWriter target) {
            if (id == null) {target.WriteLine("NULL"); return;}
            target.WriteLine(Utilities.PrimitiveToString(id.ID));
            }


        public MemberValueDataReference(ID64 x) {
            id = x;
            }

        }


    /// <summary>
    /// Holds references to the array and its shape, not copies, so later changes to the array show
    /// up when it is written.
    /// </summary>
    public abstract class MemberValueDataArrayBase:MemberValueDataRecord {
        protected Array source;
        protected ArrayDimension dimension;
        protected ArrayType atype;

        protected abstract string ValueToString(object x);

        /// <summary>
        /// The dimension parameters are written only when both the shape and the array are present;
        /// otherwise the result is an empty string.
        /// </summary>
        protected override string GetParameters() {
            string result = string.Empty;
            if(dimension != null && source != null) {result = dimension.ToParameters();}
            return result;
            }


        protected override void WriteValue(StreamWriter target) {
            if (source == null) {target.WriteLine("NULL"); return;}
            // Puts the elements on fresh lines below the header; a null array stays on the header
            // line as NULL.
            target.WriteLine();
            switch(atype) {
                case ArrayType.Regular:
                    WriteRegular(target);
                    break;
                case ArrayType.Irregular:
                    WriteIrregular(target);
                    break;
                default:
                    // Any ArrayType other than Regular or Irregular stops the write with an
                    // exception.
                    throw new NotImplementedException("Array type " + atype.ToString());
                }
            } // of WriteValue()

        void WriteRegular(StreamWriter target) {
            RegularArrayDimension regular = dimension as RegularArrayDimension;
            // If the dimension is not a RegularArrayDimension, no elements are written.
            if(regular != null) {
                int[] indexes = regular.CreateIndexes();
                // find how much Lengths are on line
                bool iterate = source.LongLength > 0;
                long clength = 1; // number of items in current line
                // Lines are split at the end of each innermost row and at most every 100 items
                // within a row.
                long hardMaxLine = regular.Lengths[regular.Rank-1];
                long softMaxLine = 100;
                if(hardMaxLine<softMaxLine) {softMaxLine = hardMaxLine;}
                string currentLine = string.Empty;
                while (iterate) {
                    object o = source.GetValue(indexes);
                    string x = ValueToString(o);
                    currentLine += x + ' ';
                    // Resetting to zero at the row end makes the soft check below pass as well, so
                    // the row's remainder is flushed. With a last length of 250, a row gives lines
                    // of 100, 100 and 50 items. With a length of 3, the soft limit drops to 3 and
                    // each row becomes one line.
                    if(clength % hardMaxLine == 0) {clength = 0;}
                    if(clength % softMaxLine == 0) {
                        target.WriteLine(currentLine); currentLine = string.Empty;
                        }
                    iterate = regular.IncreaseIndex(ref indexes);
                    clength++;
                }
            }
        } // of Write(regular)

        void WriteIrregular(StreamWriter target) {
            IrregularArrayDimension iad = dimension as IrregularArrayDimension;
            if(iad != null) {
                int[] indexes = iad.CreateIndexes();
                bool iterate = source.LongLength > 0;
                long clength = 1;
                long softMaxLine = 100;
                string currentLine = string.Empty;
                object o;
                while (iterate) {
                    bool complete;
                    int lineDelta = 0;
                    // GetItem reports whether an element exists at these indexes; only then is an
                    // element added to the line and to the count.
                    if(iad.GetItem(source, indexes, out o)) {
                        string x = ValueToString(o);
                        currentLine += x + ' ';
                        lineDelta = 1;
                        }
                    // IncreaseIndex runs before the flush check, so a line ended by the complete
                    // flag already includes the current element.
                    iterate = iad.IncreaseIndex(ref indexes,out complete);
                    if(complete || (clength % softMaxLine == 0) ) {
                        target.WriteLine(currentLine); currentLine = string.Empty; clength = 0;
                        }
                    clength += lineDelta;
                }
            }
        } // of Write(irregular)

        public MemberValueDataArrayBase(Array x,ArrayType t,ArrayDimension d) {
            source = x;
            atype = t;
            dimension = d;
            }
        }



    /// <summary>MemberValueDataArray stores array of primitive types</summary>
    public class MemberValueDataArray:MemberValueDataArrayBase {
        protected override string GetFormatID() {
            return "LIST";
            }
        protected override string ValueToString(object x) {
            return Utilities.PrimitiveToString(x);
            } // of ValueToString()
        public MemberValueDataArray(Array x,ArrayType t,ArrayDimension d)
            :base(x,t,d) {}
        } // of class MemberValueDataArray


    /// <summary>MemberValueDataReferenceArray stores array of references to ID64</summary>
    public class MemberValueDataReferenceArray:MemberValueDataArrayBase {
        protected override string GetFormatID() {
            return "REFLIST";
            }
        protected override string ValueToString(object x) {
            ID64 id = x as ID64;
            if (id == null) {return "NULL";}
            return Utilities.PrimitiveToString(id.ID);
            } // of ValueToString()
        public MemberValueDataReferenceArray(Array x,ArrayType t,ArrayDimension d)
            :base(x,t,d) {}
        } // of class MemberValueDataReferenceArray


    /// <summary>MemberValueDataBinary stores raw binary data</summary>
    public class   MemberValueDataBinary:MemberValueDataRecord {
        protected Stream source;


        /// <summary>
        /// The parameters are the stream's length and current position joined by ':', or an empty
        /// string for a null stream.
        /// </summary>
        protected override string GetFormatID() {
            return "BINARY";
            }

        protected override string GetParameters() {
            string result;
            if(source == null) {result = string.Empty;}
            else {
                ulong bSize = (ulong)source.Length;
                ulong position = (ulong)source.Position;
                result = Utilities.PrimitiveToString(bSize) + ':' + Utilities.PrimitiveToString(position);
                }
            return result;
            }
        protected override void WriteValue(StreamWriter target) {
            if(source == null) {target.Write("NULL"); target.WriteLine(); return;}
            // An empty stream gets no line break before the copied data, which keeps its body
            // short.
            if(source.Length > 0) {target.WriteLine();}
            Utilities.CopyStreamValue(source,target);
            target.WriteLine();
            } // of WriteValue()


        public MemberValueDataBinary(Stream s) {
            source = s;
            }
        } // of class MemberValueDataBinary


    } // of namespace NStorage
