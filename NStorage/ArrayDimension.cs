/*
 * Describes the shape of an array so it can be walked, copied, and written as a text parameter
 * string that can be read back. ArrayDimension is the shared contract. RegularArrayDimension keeps
 * one length per dimension of a rectangular array, while IrregularArrayDimension is a tree with
 * one node per jagged sub-array, its children held in Dimensions. ParseParameters turns a string
 * into either kind and ToParameters writes it back, using ':' between values and '<' '>' around
 * nested groups. To visit elements, call CreateIndexes to get the first valid index set, use
 * GetItem or SetItem, then call IncreaseIndex until it returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NStorage;

namespace NStorage
{
    public abstract class ArrayDimension
    {
        /// <summary>
        /// Separates lengths in a parameter string; the token NULL in place of a length marks a
        /// null sub-array.
        /// </summary>
        public const char ARRAYDIMSEPARATOR = ':';
        /// <summary>
        /// Opens a nested group of child lengths in irregular parameter strings, and ARRAYDIMEND
        /// closes it.
        /// </summary>
        public const char ARRAYDIMBEGIN = '<';
        public const char ARRAYDIMEND = '>';

        /// <summary>
        /// The number of dimensions for a regular array, or the jagged nesting depth counted from
        /// this level for an irregular one.
        /// </summary>
        protected int rank;

        /// <summary>
        /// The length of the first dimension for a regular array, or the number of elements at this
        /// level of an irregular one; a regular dimension without lengths reports 0.
        /// </summary>
        public int Length
        {
            get { return this.GetLength(); }
        }

        public int Rank
        {
            get { return this.rank; }
        }

        /// <summary>
        /// Returns a new index array with Rank entries set to the first valid position; an entry of
        /// -1 means no valid element exists along that path, e.g. regular lengths 2:0:3 give -1,
        /// -1, 0.
        /// </summary>
        public int[] CreateIndexes()
        {
            int[] indexes = new int[this.Rank];
            this.GetInitialValidIndexes(0, ref indexes);
            return indexes;
        }

        protected abstract int GetLength();

        /// <summary>
        /// Fills indexes from position dimindex onward with the first valid position, or -1 where a
        /// length is zero or absent.
        /// </summary>
        protected abstract void GetInitialValidIndexes(int dimindex, ref int[] indexes);

        /// <summary>
        /// Advances to the next element and returns false once the walk has passed the last one;
        /// the overload with changed also reports whether a carry into a higher level happened.
        /// </summary>
        public bool IncreaseIndex(ref int[] indexes)
        {
            bool changed;            
            return this.IncreaseIndex(ref indexes, out changed);
        }

        public abstract bool IncreaseIndex(ref int[] indexes, out bool changed);

        public abstract bool GetItem(Array source, int[] indexes, out Object item);

        public abstract bool SetItem(Array target, int[] indexes, Object item);

        /// <summary>
        /// Builds an empty array of the same shape whose leaf element type is BaseType.
        /// </summary>
        public abstract Array CreateCopyContainer(Type BaseType);

        /// <summary>
        /// Splits s at ':' and parses each token as an invariant-culture integer, mapping NULL to
        /// -1, so "3:NULL:5" gives 3, -1, 5. A token that is not a number makes int.Parse throw,
        /// and the callers catch that and report failure.
        /// </summary>
        private static bool Parse1DLengths(string s, out int[] lengths)
        {
            lengths = null;

            bool result;
            string[] tokens = s.Split(ArrayDimension.ARRAYDIMSEPARATOR);
            result = (tokens != null) && (tokens.Length > 0);

            if (result)
            {
                lengths = new int[tokens.Length];
                for (int i = 0; i < tokens.Length; i++)
                {
                    if (tokens[i] == "NULL")
                    {
                        lengths[i] = -1;
                    }
                    else
                    {
                        lengths[i] = int.Parse(tokens[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts exactly as many lengths as the rank, e.g. "3:4" for rank 2. Any other count, or
        /// a parse error, returns false with dimension null.
        /// </summary>
        private static bool ParseRegularParameters(string parameters, int rank, out ArrayDimension dimension)
        {
            dimension = null;
            bool result = false;

            try
            {
                int[] lengths;
                result = ArrayDimension.Parse1DLengths(parameters, out lengths);
                if (result)
                {
                    result = lengths.Length == rank;
                    if (result)
                    {
                        dimension = new RegularArrayDimension(lengths);
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Builds the node for one jagged level from its own length token. For rank 2 or more it
        /// also reads its children's lengths from a later entry of dimensions. index is this node's
        /// position among the non-null nodes at its level, which is also the position of its group
        /// in that entry. A NULL token returns true with dimension null, meaning a null sub-array.
        /// </summary>
        private static bool ParseIrregularParameters(string parameter, int rank, int index, string[] dimensions,
                                                     out ArrayDimension dimension)
        {
            dimension = null;
            bool result = false;

            try
            {
                int[] lengths;
                result = ArrayDimension.Parse1DLengths(parameter, out lengths);
                if (result)
                {
                    result = lengths.Length == 1;
                    // A NULL length (-1) leaves dimension null, and the caller stores that as a
                    // null child.
                    if (result && lengths[0] >= 0)
                    {
                        dimension = new IrregularArrayDimension(lengths[0], rank);
                    }
                }

                if (result && (rank >= 2) && (dimension != null))
                {
                    // rindex picks the entry that holds this node's children. The top call has
                    // rank equal to dimensions.Length, so rindex is 1, and each level down moves
                    // one entry further.
                    int rindex = dimensions.Length - rank + 1;
                    string[] tok1 = Utilities.SplitMultilevel(dimensions[rindex], ARRAYDIMSEPARATOR, ARRAYDIMBEGIN, ARRAYDIMEND);

                    // tok1[index] is this node's own <...> group within the children entry.
                    result = (tok1 != null) && (tok1.Length > index);
                    if (result)
                    {
                        string tok2 = tok1[index];
                        result = Utilities.DeleteEnclosePair(ARRAYDIMBEGIN, ARRAYDIMEND, ref tok2);
                        if (result)
                        {
                            string[] tok3 = Utilities.SplitMultilevel(tok2, ARRAYDIMSEPARATOR, ARRAYDIMBEGIN, ARRAYDIMEND);
                            if ((tok3 != null) && (tok3.Length == 1) && (dimension.Length > 1))
                            {
                                // one length stands for every row of the same length
                                tok3 = Enumerable.Repeat(tok3[0], dimension.Length).ToArray();
                            }
                            // After expansion there must be exactly one child length per element
                            // at this level, so a group <4> under a node of length 3 becomes 4, 4,
                            // 4; any other count fails the parse.
                            result = (tok3 != null) && (tok3.Length == dimension.Length);                            
                            if (result)
                            {
                                int nrank = rank - 1;
                                if (nrank > 1)
                                {
                                    // Strips the outer <> pair from the following entry so the
                                    // children's recursive calls can split it into their own
                                    // groups; this writes into the shared dimensions array.
                                    Utilities.DeleteEnclosePair(ARRAYDIMBEGIN, ARRAYDIMEND, ref dimensions[rindex + 1]);
                                }

                                int tok3len = tok3.Length;
                                int nindex = 0;
                                for (int i = 0; i < tok3len; i++)
                                {
                                    ArrayDimension nd;
                                    // Children get a rank one lower and nindex, their position
                                    // among non-null children, because null sub-arrays write no
                                    // group into the next entry (AddInternalParameters skips
                                    // them).
                                    result = ArrayDimension.ParseIrregularParameters(tok3[i], nrank, nindex, dimensions, out nd);

                                    if (!result) break;
                                    (dimension as IrregularArrayDimension).Dimensions[i] = nd as IrregularArrayDimension;

                                    // Only a non-null child owns a group in the next entry, so
                                    // only a non-null child advances nindex.
                                    if (nd != null)
                                    {
                                        nindex++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Entry point for jagged strings. It splits into exactly rank entries, one per nesting
        /// level, and parses from entry 0, which holds the outermost length. For example,
        /// "2:&lt;3:NULL&gt;" describes two rows, the first of length 3 and the second null.
        /// </summary>
        private static bool ParseIrregularParameters(string parameters, int rank, out ArrayDimension dimension)
        {
            dimension = null;
            bool result = false;

            try
            {
                string[] dimensions = Utilities.SplitMultilevel(parameters, ARRAYDIMSEPARATOR, ARRAYDIMBEGIN, ARRAYDIMEND);

                result = (dimensions != null) && (dimensions.Length == rank);
                if (result)
                {
                    result = ArrayDimension.ParseIrregularParameters(dimensions[0], rank, 0, dimensions, out dimension);
                }
            }
            catch (Exception)
            {                
            }

            return result;
        }

        /// <summary>
        /// Dispatches on atype. For Regular and Irregular, malformed input returns false instead of
        /// throwing; any other ArrayType throws NotSupportedException.
        /// </summary>
        public static bool ParseParameters(string parameters, ArrayType atype, int rank, out ArrayDimension dimension)
        {
            dimension = null;
            bool result = false;

            switch (atype)
            {
                case ArrayType.Regular:
                    result = ArrayDimension.ParseRegularParameters(parameters, rank, out dimension);                    
                    break;

                case ArrayType.Irregular:
                    result = ArrayDimension.ParseIrregularParameters(parameters, rank, out dimension);                    
                    break;

                default:
                    throw(new NotSupportedException("Parse Parameters - Array Type: " + atype.ToString()));                    
            }

            return result;
        }

        public abstract string ToParameters();

        public abstract ulong CalculateTotalItemCount();
    }

    /// <summary>
    /// Shape of a rectangular, multi-dimensional array: one length per dimension, with lengths null
    /// when built from a null array.
    /// </summary>
    public class RegularArrayDimension:ArrayDimension
    {
        protected int[] lengths;

        /// <summary>
        /// For a null array the rank still comes from the type t, so a null member keeps its rank
        /// while having no lengths.
        /// </summary>
        public RegularArrayDimension(Array x, Type t)
        {
            CreateDimension(x, t);
        }

        public RegularArrayDimension(int[] dlengths)
        {
            CreateDimension(dlengths);
        }
        
        protected override int GetLength()
        {
            if (lengths == null) return 0;
            return this.lengths[0];
        }

        /// <summary>
        /// With lengths [2,3] both entries become 0. A zero or -1 length sets its own entry and
        /// every earlier one down to dimindex to -1. When lengths is null nothing is written.
        /// </summary>
        protected override void GetInitialValidIndexes(int dimindex, ref int[] indexes)
        {
            if ((this.lengths != null) && (this.lengths.Length > 0))
            {
                if (lengths[this.rank - 1] > 0)
                {
                    indexes[this.rank - 1] = 0;
                }
                else
                {
                    indexes[this.rank - 1] = -1;
                }

                for (int i = this.rank - 2; i >= dimindex; i--)
                {
                    if ((indexes[i + 1] >= 0) && (this.lengths[i] > 0))
                    {
                        indexes[i] = 0;
                    }
                    else
                    {
                        indexes[i] = -1;
                    }
                }
            }
        }

        private void CreateDimension(Array x, Type t)
        {

            if (x == null)
            {
                this.lengths = null;
                this.rank = t.GetArrayRank();
                return;
            }

            this.rank = x.Rank;
            this.lengths = Utilities.GetArrayDimensions(x);            
        }


        private void CreateDimension(int[] dlengths)
        {

            if (dlengths == null)
            {
                this.lengths = null;
                this.rank = 0;
                return;
            }

            this.rank = dlengths.Length;
            this.lengths = dlengths;
        }

        public int GetLengths(int dim)
        {
            if (this.lengths == null) return 0;
            return this.lengths[dim];
        }

        public int[] Lengths
        {
            get { return this.lengths; }
        }

        /// <summary>
        /// Odometer step with the last dimension changing fastest. With lengths [2,3], [0,2]
        /// becomes [1,0] with changed true and returns true, while [1,2] wraps to [0,0] and returns
        /// false, which ends the walk.
        /// </summary>
        public override bool IncreaseIndex(ref int[] indexes, out bool changed)
        {
            int dim = this.rank - 1;
            changed = false;

            do
            {
                indexes[dim]++;
                if (indexes[dim] < this.lengths[dim])
                {
                    break;
                }

                indexes[dim] = 0;
                dim--;

                changed = true;

            } while (dim >= 0);

            return (dim >= 0);
        }

        public override bool GetItem(Array source, int[] indexes, out Object item)
        {
            item = null;
            bool result = false;

            // Fails without touching the array when the index count does not match the rank;
            // otherwise Array.GetValue checks the bounds and throws if an index is out of range.
            if ((source != null) && (indexes != null) && (indexes.Length == this.rank))
            {
                item = source.GetValue(indexes);
                result = true;
            }

            return result;
        }

        public override bool SetItem(Array target, int[] indexes, Object item)
        {
            bool result = false;

            if ((target != null) && (indexes != null) && (indexes.Length == this.rank))
            {
                target.SetValue(item, indexes);
                result = true;
            }

            return result;
        }

        public override Array CreateCopyContainer(Type BaseType)
        {
            if (this.lengths == null) return null;
            // Array.CreateInstance with the lengths array makes a rectangular array of the same
            // rank and sizes.
            return Array.CreateInstance(BaseType, this.lengths);
        }

        /// <summary>
        /// Writes the lengths separated by ':', e.g. "3:4", which is the form
        /// ParseRegularParameters reads; when lengths is null the result is an empty string.
        /// </summary>
        public override string ToParameters()
        {
            string result = string.Empty;

            if (lengths != null)
            {
                result = Utilities.PrimitiveToString(GetLengths(0));
                for (int i = 1; i < this.Rank; i++)
                {
                    result = result + ARRAYDIMSEPARATOR + Utilities.PrimitiveToString(GetLengths(i));
                }
            }

            return result;
        }

        /// <summary>
        /// Product of all lengths, e.g. 3 * 4 = 12. The result is 0 when there are no lengths, and
        /// any zero length also gives 0.
        /// </summary>
        public override ulong CalculateTotalItemCount()
        {
            ulong result = 0;
            if ((lengths != null) && (lengths.Length>0))
            {
                result = 1;

                for (int i = 0; i < lengths.Length; i++)
                {
                    result *= (ulong)(lengths[i]);
                }

            }            

            return result;
        }
    }

    /// <summary>
    /// Tree node for one level of a jagged array: length elements at this level and, for rank above
    /// 1, one child node per element, null where that element is a null sub-array.
    /// </summary>
    public class IrregularArrayDimension : ArrayDimension
    {
        protected int length;
        /// <summary>
        /// Child nodes by element position. The list itself may be null, for example when the node
        /// is built from an array whose elements are not arrays.
        /// </summary>
        protected List<IrregularArrayDimension> dimensions;



        protected override int GetLength()
        {
            return this.length;
        }

        /// <summary>
        /// Rank 1 writes 0 or -1 at dimindex. Higher ranks ask each non-null, non-empty child in
        /// order to fill the deeper entries and pick the first whose next entry is valid. For
        /// example, children of lengths 0, null and 2 give index 2 with the deeper entry 0; if no
        /// child qualifies the result is -1.
        /// </summary>
        protected override void GetInitialValidIndexes(int dimindex, ref int[] indexes)
        {            

            if (this.rank == 1)
			{
                if (this.Length > 0)
                {
                    indexes[dimindex] = 0;
                }
                else
                {
                    indexes[dimindex] = -1;
                }
               
			}
			else
			{
                
                int v = -1;
				
                if ((this.dimensions != null) && (this.dimensions.Count > 0))
				{
					for (int i = 0; i < this.dimensions.Count; ++i)
					{
						if ((this.dimensions[i] != null) && (this.dimensions[i].Length > 0))
						{
							this.dimensions[i].GetInitialValidIndexes(dimindex + 1, ref indexes);
							if (indexes[dimindex + 1] >= 0) 
							{
								v = i;
								break;
							}							
						}
					}					
				}

                indexes[dimindex] = v;

			}

        }

        public IrregularArrayDimension(Array x, Type t)
        {
            CreateDimensions(x, t);
        }

        /// <summary>
        /// Used by the parser. The list holds length null slots so children can be assigned by
        /// position through Dimensions[i]; a negative length would make the allocation throw, which
        /// the parser avoids by not building a node for NULL.
        /// </summary>
        public IrregularArrayDimension(int length, int rank)
        {
            this.length = length;
            this.rank = rank;
            this.dimensions = new List<IrregularArrayDimension>(new IrregularArrayDimension[length]);
        }

        private void CreateDimensions(Array x, Type t)
        {

            Type bt;
            ArrayType at;
            // Rank comes from the declared type t, so it is known even when x is null.
            Utilities.GetArrayType(t, out bt, out this.rank, out at); 

            if (x == null)
            {
                this.dimensions = null;
                this.length = 0;
                return;
            }
            
            this.length = x.Length;

            // Sub-arrays are walked recursively with the element type as their own type; null
            // elements keep a null slot so positions line up with the array.
            bt = t.GetElementType();

            if (Utilities.IsArray(bt))
            {
                this.dimensions = new List<IrregularArrayDimension>();

                for (int i = 0; i < this.length; i++)
                {
                    Array tmp=(Array)(x.GetValue(i));
                    IrregularArrayDimension d=null;
                    if (tmp != null)
                    {
                        d = new IrregularArrayDimension(tmp,bt);                        
                    }
                    this.dimensions.Add(d);
                }
            }
            else
            {
                this.dimensions = null;
            }

            return;
        }

        /// <summary>
        /// Reading this property on a node whose dimensions are null replaces them with an empty
        /// list, which changes what ToParameters writes for that node (a length instead of NULL).
        /// </summary>
        public List<IrregularArrayDimension> Dimensions
        {
            get 
            {
                if (this.dimensions == null)
                {
                    this.dimensions = new List<IrregularArrayDimension>();
                }
                return this.dimensions; 
            }
        }

        /// <summary>
        /// Returns the shared length when every child is non-null with the same length, so rows 3,
        /// 3, 3 give 3. Returns -1 if lengths differ or only some children are null. Returns 0 when
        /// all children are null, when the first child has length 0 and the rest match, or when
        /// there are no children.
        /// </summary>
        public int IsRegular()
        {
            if ((this.dimensions != null) && (this.length>0))
            {
                IrregularArrayDimension d = this.dimensions[0];

                if (d != null)
                {
                    int d0len = d.Length;
                    for (int i = 1; i < this.length; i++)
                    {
                        IrregularArrayDimension dnext = this.dimensions[i];
                        if ((dnext == null) || (dnext.Length != d0len)) return -1;
                    }

                    return d0len;
                }
                else
                {
                    for (int i = 1; i < this.length; i++)
                    {
                        IrregularArrayDimension dnext = this.dimensions[i];
                        if (dnext != null) return -1;
                    }

                    return 0;
                }
                         
            }
            else return 0;
            
        }

        /// <summary>
        /// Lists this node's child lengths for its group. It writes a single number when IsRegular
        /// gives a positive shared length, and the parser repeats that number. Otherwise it writes
        /// one entry per child, with NULL for null children, e.g. "3:NULL". An empty child list
        /// writes "0".
        /// </summary>
        protected string InternalToParameters()
        {
            if (rank == 1)
            {
                return string.Empty;
            }

            if (this.dimensions == null)
            {
                return "NULL";
            }

            int isr = this.IsRegular();
            if (isr > 0)
            {
                return Utilities.PrimitiveToString(isr);
            }

            
            if (this.dimensions.Count > 0)
            {
                ArrayDimension ad0 = this.dimensions[0];
                string spec;

                if (ad0 != null)
                {
                    spec = Utilities.PrimitiveToString(ad0.Length);
                }
                else
                {
                    spec = "NULL";
                }
                
                for (int i = 1; i < this.dimensions.Count; i++)
                {
                    ad0 = this.dimensions[i];
                    string lengthstring;
                    if (ad0 != null)
                    {
                        lengthstring = Utilities.PrimitiveToString(ad0.Length);
                    }
                    else
                    {
                        lengthstring = "NULL";
                    }

                    spec = spec + NStorage.ArrayDimension.ARRAYDIMSEPARATOR + lengthstring;
                }

                return spec;
            }
            else 
            {
                return Utilities.PrimitiveToString(0);
            }

        }

        /// <summary>
        /// Appends this node's &lt;...&gt; group to target[index], with a ':' prefix when that
        /// entry already has content, so all nodes at one level share one entry in order. For rank
        /// above 2 it then recurses non-null children into entry index + 1. It then wraps each
        /// entry from there on in one more &lt;&gt; pair, which is the layer the parser strips
        /// before splitting those entries.
        /// </summary>
        protected void AddInternalParameters(int index, ref List<string> target)
        {
            if (rank > 1)
            {
                string separator = string.Empty;

                if (!string.IsNullOrEmpty(target[index]))
                {
                    separator = separator + NStorage.ArrayDimension.ARRAYDIMSEPARATOR.ToString();
                }

                target[index] = target[index] + separator + NStorage.ArrayDimension.ARRAYDIMBEGIN + this.InternalToParameters() + NStorage.ArrayDimension.ARRAYDIMEND;
                                
                if ((rank > 2) && (this.dimensions != null))
                {
                    target.Add(string.Empty);
                    int nindex = index + 1;
                    for (int i = 0; i < this.dimensions.Count; i++)
                    {
                        IrregularArrayDimension tmp = this.dimensions[i];
                        if (tmp != null)
                        {
                            tmp.AddInternalParameters(nindex, ref target);
                        }
                    }
                    for (int i = nindex; i < target.Count; i++)
                    {
                        target[i] = ARRAYDIMBEGIN + target[i] + ARRAYDIMEND;                        
                    }
                }


            }

           
        }

        /// <summary>
        /// Writes the outer length, then ':' before each level entry, so two rows of lengths 3 and
        /// null give "2:&lt;3:NULL&gt;"; a node with null dimensions writes NULL.
        /// </summary>
        public override string ToParameters()
        {
            string s = string.Empty;            

            if (this.dimensions != null)
            {
                s = Utilities.PrimitiveToString(this.length);

                if (rank > 1)
                {
                    List<string> tot = new List<string>();
                    tot.Add(string.Empty);
                    int index = 0;
                    this.AddInternalParameters(index, ref tot);

                    for (int i = 0; i < tot.Count; i++)
                    {
                        s = s + NStorage.ArrayDimension.ARRAYDIMSEPARATOR;
                        s = s + tot[i];
                    }
                }
            }
            else
            {
                s = "NULL";
            }


            return s;
        }


        /// <summary>
        /// Advances the entries from index onward. Rank 1 counts up; on passing length it resets to
        /// 0 with changed true and returns false so the parent moves on. Higher ranks first let the
        /// current child advance. If that child is exhausted, the next non-null child with length
        /// above 0 is selected and the deeper entries reset to 0.
        /// </summary>
        protected bool IncreaseIndex(int index, ref int[] indexes, out bool changed)
        {
            bool result = false;
            changed = false;

            if (this.rank == 1)
            {
                indexes[index]++;
                result = (indexes[index] < this.length);

                if (!result)
                {
                    indexes[index] = 0;
                    changed = true;
                }
            }
            else
            {
                if ((this.dimensions != null) && (this.dimensions.Count > 0))
                {
                    int di = indexes[index];

                    // An entry already at or past length means this level is finished, so false is
                    // returned and the indexes stay as they are.
                    if (di < this.length)
                    {
                        IrregularArrayDimension ad = this.dimensions[di];

                        if (ad != null)
                        {
                            result = ad.IncreaseIndex(index + 1, ref indexes, out changed);
                            if (result)
                            {
                                indexes[index] = di;
                            }
                            else
                            {
                                for (int i = di + 1; i < this.dimensions.Count; i++)
                                {
                                    if (this.dimensions[i] != null)
                                    {
                                        if (dimensions[i].Length > 0)
                                        {
                                            result = true;
                                            indexes[index] = i;
                                            changed = true;

                                            for (int j = index + 1; j < indexes.Length; j++)
                                            {
                                                indexes[j] = 0;
                                            }

                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // No later child can take over, so this level is pushed past its range
                        // with deeper entries zeroed and false is returned; at the top level this
                        // ends the walk.
                        if (!result)
                        {
                            changed = true;
                            indexes[index]++;
                            for (int i = index + 1; i < indexes.Length; i++)
                            {
                                indexes[i] = 0;
                            }
                        }
                    }
                    
                }


            }


            return result;

        }
        
        public override bool IncreaseIndex(ref int[] indexes, out bool changed)
        {
            return this.IncreaseIndex(0, ref indexes, out changed);
        }

        /// <summary>
        /// Follows indexes down the jagged array with one GetValue per level. It returns false
        /// without throwing when an entry is out of range (including -1) or a sub-array on the path
        /// is null.
        /// </summary>
        protected bool GetItem(Array source, int index, int[] indexes, out Object item)
        {
            bool result = false;
            item = null;
            int i = indexes[index];

            if ((i >= 0) && (i< this.length))
            {
                if (this.rank == 1)
                {
                    item = source.GetValue(i);
                    result = true;
                }
                else
                {
                    if ((this.dimensions != null) && (this.dimensions[i] != null))
                    {
                        Array tmp =(Array)(source.GetValue(i));
                        if (tmp!=null)
                        {
                            result=this.dimensions[i].GetItem(tmp,index+1,indexes,out item);
                        }                        
                    }
                }
            }

            return result;

        }

        public override bool GetItem(Array source, int[] indexes, out object item)
        {
            return this.GetItem(source, 0, indexes, out item);
        }

        /// <summary>
        /// Same walk as GetItem; only the leaf array is written, and a null sub-array on the path
        /// makes it return false.
        /// </summary>
        public bool SetItem(Array target, int index, int[] indexes, Object item)
        {
            bool result = false;
            int i = indexes[index];

            if ((i >= 0) && (i < this.length))
            {
                if (this.rank == 1)
                {
                    target.SetValue(item, i);
                    result = true;
                }
                else
                {
                    if ((this.dimensions != null) && (this.dimensions[i] != null))
                    {
                        Array tmp = (Array)(target.GetValue(i));
                        if (tmp != null)
                        {
                            result = this.dimensions[i].SetItem(tmp, index + 1, indexes, item);
                        }
                    }
                }
            }

            return result;
        }
                
        public override bool SetItem(Array target, int[] indexes, Object item)
        {
            return this.SetItem(target, 0, indexes, item);
        }


        /// <summary>
        /// Rebuilds the jagged shape with BaseType leaves. Each level's element type comes from
        /// GenerateArrayType for one rank less, and null children stay null.
        /// </summary>
        public override Array CreateCopyContainer(Type BaseType)
        {
            Array result = null;

            if (this.rank == 1)
            {
                result = Array.CreateInstance(BaseType, this.length);                                
            }
            else
            {             
                Type subtype = Utilities.GenerateArrayType(rank - 1, ArrayType.Irregular, BaseType);
                result = Array.CreateInstance(subtype, this.length);

                if (this.dimensions != null)
                {
                    for (int i = 0; i < this.dimensions.Count; i++)
                    {
                        Array tmp = null;

                        if (this.dimensions[i] != null)
                        {
                            tmp = this.dimensions[i].CreateCopyContainer(BaseType);                            
                        }
                        result.SetValue(tmp, i);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts leaf elements by summing over the children, so rows of 3, null and 2 give 5; rank
        /// 1 returns its own length.
        /// </summary>
        public override ulong CalculateTotalItemCount()
        {
            ulong result = 0;
            if (rank == 1)
            {
                result = (ulong)length;
            }
            else if ((this.dimensions != null) && (this.dimensions.Count > 0))
            {
                for (int i = 0; i < this.dimensions.Count; i++)
                {
                    if (this.dimensions[i] != null)
                    {
                        result += this.dimensions[i].CalculateTotalItemCount();
                    }
                }
            }

            return result;
        }
    }
}
