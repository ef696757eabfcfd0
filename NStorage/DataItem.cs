/*
 * Models an object graph as data items on the way to and from storage. Objects (BaseObjectDataItem
 * and its subclasses) carry a numeric ID and a TypeDescriptor, and ObjectDataItem holds member
 * items. Each member item pairs a name and type with a value item that is a plain value, a
 * reference to another object item, a stream or an array. CreateDataRecord turns an item into a
 * DataRecord once and caches it; containers recurse, so an object builds its fields' records and
 * each field builds its value's record. A reference is written only as a copy of its target's
 * ID64. The error classes stand in for failed members or objects and print diagnostic text through
 * ToString.
 */
namespace NStorage
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	public abstract class DataItem
	{
		/// <summary>
		/// May be null: the error items MemberValueError, FieldDataItemExceptionError and
		/// NotInstantiatedErrorObjectDataItem pass null to the base constructor.
		/// </summary>
		protected TypeDescriptor type;
		protected DataRecord dataRecord;

		/// <summary>
		/// Reached only through CreateDataRecord, which calls it once and caches the result in
		/// dataRecord.
		/// </summary>
		protected abstract DataRecord GetDataRecord();

		public DataItem(TypeDescriptor t)
		{
			type = t;
		}

		/// <summary>
		/// Builds the record only on the first call and returns early afterwards.
		/// type.CreateDataRecord runs before GetDataRecord because overrides such as FieldDataItem
		/// and ObjectDataItem read the type's TypeRecord. A null type makes this throw.
		/// </summary>
		public void CreateDataRecord()
		{
			if (dataRecord == null)
			{
				type.CreateDataRecord();
				dataRecord = GetDataRecord();
			}
		}

		/// <summary>
		/// Stays null until CreateDataRecord has run.
		/// </summary>
		public DataRecord ItemDataRecord
		{
			get { return dataRecord; }
		}

		public TypeDescriptor Type
		{
			get { return type; }
		}

		public override string ToString()
		{
			return type != null ? "{" + type.ToString() + "}" : string.Empty;
		}
	}

	public abstract class MemberValueDataItem : DataItem
	{
		public MemberValueDataItem(TypeDescriptor t)
			: base(t)
		{
		}
	}

	public class MemberValueValue : MemberValueDataItem
	{
		protected object value;

		public MemberValueValue(TypeDescriptor t, object x)
			: base(t)
		{
			value = x;
		}

		#region Override: MemberValueDataItem

		protected override DataRecord GetDataRecord()
		{
			return new MemberValueDataValue(value);
		}

		#endregion

		public object MemberValue
		{
			get { return value; }
		}

		public override string ToString()
		{
			return value != null ? value.ToString() : "NULL";
		}
	}

	public class MemberValueReference : MemberValueDataItem
	{
		protected BaseObjectDataItem reference;

		public MemberValueReference(TypeDescriptor t, BaseObjectDataItem x)
			: base(t)
		{
			reference = x;
		}

		#region Override: MemberValueDataItem

		/// <summary>
		/// The record stores no object data, only a new ID64 built from the target's numeric ID, or
		/// a null ID when there is no target.
		/// </summary>
		protected override DataRecord GetDataRecord()
		{
			ID64 id = null;
			if (reference != null)
			{
				id = new ID64(reference.ID64);
			}
			return new MemberValueDataReference(id);
		}

		#endregion

		public BaseObjectDataItem MemberReference
		{
			get { return reference; }
			set { reference = value; }
		}

		public override string ToString()
		{
			return reference != null ? reference.ToString() : "NULL";
		}
	}

	public class MemberValueStream : MemberValueDataItem
	{
		protected Stream stream;

		public MemberValueStream(TypeDescriptor t, Stream x)
			: base(t)
		{
			stream = x;
		}

		#region Override: MemberValueDataItem

		protected override DataRecord GetDataRecord()
		{
			return new MemberValueDataBinary(stream);
		}

		#endregion

		public Stream MemberStream
		{
			get { return stream; }
		}

		/// <summary>
		/// Calling this builds and caches the record as a side effect, because the printed text is
		/// the record's Parameters.
		/// </summary>
		public override string ToString()
		{
			if (stream == null) return "NULL";
			
			CreateDataRecord();

			return (dataRecord as MemberValueDataRecord).Parameters;
		}
	}

	/// <summary>
	/// Array member value. For value elements, source holds the array itself. For reference
	/// elements, references is a second container that is walked with the same indexes as the ID64
	/// container built in GetDataRecord, and each of its entries is a BaseObjectDataItem or null.
	/// </summary>
	public class MemberValueArray : MemberValueDataItem
	{
		protected Array source;
		protected Array references;
		protected ArrayDimension adimension;

		public MemberValueArray(ArrayTypeDescriptor t, Array x)
			: base(t)
		{
			source = x;
			// The dimension must exist first, because CreateReferences reads adimension.
			CreateDimension();
			CreateReferences();
		}

		/// <summary>
		/// Used when the dimension is already known: refdata chooses whether x fills references or
		/// source, and no dimension or references container is built here.
		/// </summary>
		public MemberValueArray(ArrayTypeDescriptor t, ArrayDimension d, Array x, bool refdata)
			: base(t)
		{
			adimension = d;
			if (refdata) references = x;
			else source = x;
		}

		/// <summary>
		/// A type that is not an ArrayTypeDescriptor reports ArrayType.Unknown, so it reaches the
		/// default branch and throws.
		/// </summary>
		protected virtual void CreateDimension()
		{
			switch(this.ArrayType)
			{
				case ArrayType.Regular:
					{
						adimension = new RegularArrayDimension(source, type.TargetType);
						break;
					}
				case ArrayType.Irregular:
					{
						adimension = new IrregularArrayDimension(source, type.TargetType);
						break;
					}
				default:
					{
						throw new NotImplementedException("Array type " + this.ArrayType.ToString());
					}
			}
		}

		protected virtual void CreateReferences()
		{
			switch(this.ElementType)
			{
				case ElementType.Value:
					{
						// Array of values
						references = null;
						break;
					}
				case ElementType.Reference:
					{
						if (adimension != null && source != null)
						{
							// Creates only an object-typed container from the dimension; this
							// constructor does not fill it.
							references = adimension.CreateCopyContainer(typeof(object));
						}
						else
						{
							references = null;
						}
						break;
					}
				default:
					{
						throw new NotImplementedException("Array element type " + this.ElementType.ToString());
					}
			}
		}

		public Array SourceArray
		{
			get { return source; }
			set { source = value; }
		}

		public Array ReferencesContainer
		{
			get { return references; }
		}

		public ArrayType ArrayType
		{
			get
			{
				ArrayTypeDescriptor typeData = type as ArrayTypeDescriptor;
				if (typeData == null) return ArrayType.Unknown;
				return typeData.ArrayType;
			}
		}

		public ElementType ElementType
		{
			get
			{
				ArrayTypeDescriptor typeData = type as ArrayTypeDescriptor;
				if (typeData == null) return ElementType.Unknown;
				return typeData.ElementType;
			}
		}

		public ArrayDimension Dimension
		{
			get { return adimension; }
		}

		#region Override: MemberValueDataItem

		/// <summary>
		/// For reference arrays, each object item in references is replaced by a copy of its ID64
		/// at the same index in a new ID64 container. If references or the dimension is null, a
		/// null container is passed on.
		/// </summary>
		protected override DataRecord GetDataRecord()
		{
			MemberValueDataArrayBase avData = null;
			switch(this.ElementType)
			{
				case ElementType.Value:
					{
						avData = new MemberValueDataArray(source, this.ArrayType, adimension);
						break;
					}
				case ElementType.Reference:
					{
						Array newRefs = null;
						if (references != null && adimension != null)
						{
							newRefs = adimension.CreateCopyContainer(typeof(ID64));

							// CreateIndexes gives the starting index set. IncreaseIndex advances
							// it and returns false after the last element.
							int[] indexes = adimension.CreateIndexes();
							// An empty container starts with hasMore false, so GetItem is never
							// called on it.
							bool hasMore = newRefs.LongLength > 0;
							while (hasMore)
							{
								object refDataO;
								ID64 id = null;
								if (adimension.GetItem(references, indexes, out refDataO))
								{
									// A null element leaves id null, so the slot is set to null. A
									// non-null element that is not a BaseObjectDataItem makes boi
									// null, and reading its ID throws.
									if (refDataO != null)
									{
										BaseObjectDataItem boi = refDataO as BaseObjectDataItem;
										id = new ID64(boi.ID64);
									}
									adimension.SetItem(newRefs, indexes, id);
								}

								hasMore = adimension.IncreaseIndex(ref indexes);
							}
						}

						avData = new MemberValueDataReferenceArray(newRefs, this.ArrayType, adimension);
						break;
					}
				default:
					{
						throw new NotImplementedException("Array element type " + this.ElementType.ToString());
					}
			}
			return avData;
		}
		#endregion

		public override string ToString()
		{
			string sType = type != null ? "{" + type.ToString() + "}" : string.Empty;
			// Prints as "<dimension parameters> {type}", or "NULL {type}" when no dimension was
			// built.
			string sDim = adimension == null ? "NULL" : "<" + adimension.ToParameters() + ">";
			return sDim + " " + sType;
		}
	}

	#region Member Data Item

	/// <summary>
	/// Base class for Member as Data
	/// </summary>
	public abstract class MemberDataItem : DataItem
	{
		protected string name;
		protected MemberValueDataItem value;
		protected abstract string GetMemberID();
		
		public MemberDataItem(string aName, TypeDescriptor t, MemberValueDataItem x)
			: base(t)
		{
			name = aName;
			value = x;
		}

		public string MemberName
		{
			get { return name; }
		}

		public MemberValueDataItem MemberValue
		{
			get { return value; }
		}

		/// <summary>
		/// True when the value is a MemberValueError or subclass, or a reference whose target is an
		/// ErrorObjectDataItem or any of its subclasses. A null value counts as no error.
		/// </summary>
		public bool IsErrorValue
		{
			get
			{
				bool isError = false;
				if (value != null)
				{
					isError = value is MemberValueError;
					if (!isError)
					{
						MemberValueReference mvr = value as MemberValueReference;
						if (mvr != null && mvr.MemberReference != null)
						{
							isError = mvr.MemberReference is ErrorObjectDataItem;
						}
					}
				}
				return isError;
			}
		}

		protected virtual string ValueToString()
		{
			if (value != null) return value.ToString();
			return "NULL";
		}

		/// <summary>
		/// Produces "&lt;member id&gt; &lt;name&gt; {&lt;type&gt;} = &lt;value&gt;", for example
		/// "DATA count {Int32} = 5".
		/// </summary>
		public override string ToString()
		{
			string sType = type != null ? type.ToString() : string.Empty;
			string d = GetMemberID() + " " + name + " " + "{" + sType + "}";
			sType = ValueToString();
			d += " " + "=" + " " + sType;
			return d;
		}
	}

	/// <summary>
	/// Represents a field of an object serialized as data
	/// </summary>
	public class FieldDataItem : MemberDataItem
	{
		protected override string GetMemberID()
		{
			return "DATA";
		}

		public FieldDataItem(string aName, TypeDescriptor t, MemberValueDataItem x)
			: base(aName, t, x)
		{
		}

		/// <summary>
		/// The value must be non-null. Its record is built first so that ItemDataRecord is set; a
		/// record that is not a MemberValueDataRecord reaches the constructor as null.
		/// </summary>
		protected override DataRecord GetDataRecord()
		{
			value.CreateDataRecord();
			return new FieldDataRecord(name, Type.TypeRecord, value.ItemDataRecord as MemberValueDataRecord);
		}
	}

	/// <summary>
	/// Represents a property of an object serialized as data
	/// </summary>
	public class PropertyDataItem : MemberDataItem
	{
		protected override string GetMemberID()
		{
			return "PROPERTY";
		}

		public PropertyDataItem(string aName, TypeDescriptor t, MemberValueDataItem x)
			: base(aName, t, x)
		{
		}

		/// <summary>
		/// Same order as FieldDataItem: the value's record first, then the property record that
		/// wraps it.
		/// </summary>
		protected override DataRecord GetDataRecord()
		{
			value.CreateDataRecord();
			return new PropertyDataRecord(name, Type.TypeRecord, value.ItemDataRecord as MemberValueDataRecord);
		}
	}
	#endregion

	#region Base Objects
	/// <summary>
	/// Class to represent a single object as data
	/// </summary>
	public class BaseObjectDataItem : DataItem
	{
		protected UInt64 id64;
		protected object source;
		/// <summary>
		/// One shared placeholder with ID 0 and a null type, returned by Unassigned. Its ToString
		/// prints "UNASSIGNED: OBJECT~0 {}".
		/// </summary>
		private static BaseObjectDataItem unassigned = new UnassignedErrorObjectDataItem(0, null);

		protected override DataRecord GetDataRecord()
		{
			throw new NotImplementedException("BaseObjectDataItem: GetDataRecord");
		}

		public BaseObjectDataItem(UInt64 id, object x, TypeDescriptor t)
			: base(t)
		{
			id64 = id;
			source = x;
		}

		public BaseObjectDataItem(UInt64 id, TypeDescriptor t)
			: base(t)
		{
			id64 = id;
		}

		private BaseObjectDataItem()
			: base(null)
		{
		}

		#region Properties
		public UInt64 ID64
		{
			get { return id64; }
			set { id64 = value; }
		}

		public object Source
		{
			get { return source; }
			set { source = value; }
		}
		#endregion

		public override string ToString()
		{
			string sType = type != null ? type.ToString() : string.Empty;
			// For example ID 5 gives "OBJECT~5 {<type>}".
			return "OBJECT" + '~' + this.ID64 + " " + "{" + sType + "}" ;
		}

		public static BaseObjectDataItem Unassigned
		{
			get { return unassigned; }
		}

		/// <summary>
		/// One line per non-null item, followed by each non-null field of an ObjectDataItem on its
		/// own line, indented four spaces. Null items are skipped. A null or empty list returns an
		/// empty string.
		/// </summary>
		public static string PrintList(List<BaseObjectDataItem> list)
		{
			string sd = "";
			if (list != null && list.Count > 0)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				for (int i = list.Count, j = 0; j < i; j++)
				{
					BaseObjectDataItem bodi = list[j];
					if (bodi != null)
					{
						string s = bodi.ToString();
						ObjectDataItem odi = bodi as ObjectDataItem;
						if (odi != null && odi.Fields != null && odi.Fields.Count > 0)
						{
							for (int k = odi.Fields.Count, n = 0; n < k; n++)
							{
								MemberDataItem mem = odi.Fields[n];
								if (mem != null)
								{
									s += System.Environment.NewLine + "    " + mem.ToString();
								}
							}
						}
						if (!string.IsNullOrEmpty(s))
						{
							sb.AppendLine(s);
						}
					}
				}
				sd = sb.ToString();
			}
			return sd;
		}
	}

	/// <summary>
	/// Class to represent an object object as data
	/// </summary>
	public class ObjectDataItem : BaseObjectDataItem
	{
		/// <summary>
		/// Created on first read of Fields. GetDataRecord and the error checks test this field
		/// directly, so they treat a never-read list as having no fields.
		/// </summary>
		protected List<MemberDataItem> fields;
		protected bool restored;
		protected Storers.Storer storer;
		protected TypeDescriptor storerType;

		public ObjectDataItem(UInt64 id, object x, TypeDescriptor t)
			: base(id, x, t)
		{
		}

		public ObjectDataItem(UInt64 id, TypeDescriptor t)
			: base(id, t)
		{
		}

		public List<MemberDataItem> Fields
		{
			get
			{
				if (fields == null)
				{
					fields = new List<MemberDataItem>();
				}
				return fields;
			}
		}

		/// <summary>
		/// Fields are written in list order. FieldDataItemError entries are skipped and produce no
		/// record, while a normal field that holds an error value is still processed.
		/// </summary>
		protected override DataRecord GetDataRecord()
		{
			ObjectDataRecord objRec = new ObjectDataRecord(type.TypeRecord, id64);
			if (fields != null && fields.Count > 0)
			{
				for (int i = 0; i < fields.Count; i++)
				{
					if (fields[i] is FieldDataItemError)
					{
						continue;
					}
					fields[i].CreateDataRecord();
					objRec.Records.Add(fields[i].ItemDataRecord);
				}
			}
			return objRec;
		}

		public bool ReferencesRestored
		{
			get { return restored; }
			set { restored = value; }
		}

		public Storers.Storer Storer
		{
			get { return storer; }
			set { storer = value; }
		}

		public TypeDescriptor StorerType
		{
			get { return storerType; }
			set { storerType = value; }
		}

		/// <summary>
		/// An object counts as wrapped once a Storer has been assigned.
		/// </summary>
		public bool IsWrapped
		{
			get { return storer != null; }
		}

		/// <summary>
		/// Checks the same condition as GetErrorFields but stops at the first match. Null entries
		/// are skipped.
		/// </summary>
		public bool HasErrorFields
		{
			get
			{
				if (fields != null)
				{
					for (int i = 0; i < fields.Count; i++)
					{
						if (fields[i] != null)
						{
							if (fields[i] is FieldDataItemError || fields[i].IsErrorValue)
							{
								return true;
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Returns null rather than an empty list when there are no fields or none are in error.
		/// </summary>
		public List<FieldDataItem> GetErrorFields()
		{
			List<FieldDataItem> lst = null;
			if (fields != null)
			{
				for (int i = 0; i < fields.Count; i++)
				{						
					if (fields[i] != null)
					{
						if (fields[i] is FieldDataItemError || fields[i].IsErrorValue)
						{
							if (lst == null)
							{
								lst = new List<FieldDataItem>();
							}
							lst.Add(fields[i] as FieldDataItem);
						}
					}
				}
			}
			return lst;
		}
	}

	/// <summary>
	/// Class to represent a string object as data
	/// </summary>
	public class StringDataItem : BaseObjectDataItem
	{
		public StringDataItem(UInt64 id, string x, TypeDescriptor t)
			: base(id, x, t)
		{
		}

		public StringDataItem(UInt64 id, TypeDescriptor t)
			: base(id, t)
		{
		}

		/// <summary>
		/// A Source that is not a string is written as a null string.
		/// </summary>
		protected override DataRecord GetDataRecord()
		{
			return new StringDataRecord(type.TypeRecord, id64, source as string);
		}

		public string SourceString
		{
			// Direct cast, so a Source set to a non-string through the public setter throws
			// InvalidCastException.
			get { return (string)source; }
		}
	}

	/// <summary>
	/// Class to represent a primitive object as data
	/// </summary>
	public class PrimitiveObjectDataItem : BaseObjectDataItem
	{
		public PrimitiveObjectDataItem(UInt64 id, object x, TypeDescriptor t)
			: base(id, x, t)
		{
		}

		public PrimitiveObjectDataItem(UInt64 id, TypeDescriptor t)
			: base(id, t)
		{
		}

		protected override DataRecord GetDataRecord()
		{
			return new PrimitiveObjectDataRecord(type.TypeRecord, id64, source);
		}
	}
	#endregion

	#region Error Member Data Item
	/// <summary>
	/// Class to represent a member value error as data
	/// </summary>
	public class MemberValueError : MemberValueDataItem
	{
		/// <summary>
		/// Base of the member-value errors. The constructor passes a null type, so GetDataRecord
		/// would fail at the type step before reaching this override.
		/// </summary>
		protected string data;

		protected override DataRecord GetDataRecord()
		{
			throw new NotImplementedException();
		}

		public MemberValueError(string s)
			: base(null)
		{
			data = s;
		}

		public override string ToString()
		{
			// With no text this falls back to DataItem.ToString, which returns an empty string
			// because the type is always null here.
			if (string.IsNullOrEmpty(data)) return base.ToString();
			return data;
		}
	}

	/// <summary>
	/// Stores the exception's full ToString text; a null exception throws in the constructor.
	/// </summary>
	public class MemberValueException : MemberValueError
	{
		public MemberValueException(Exception ex)
			: base(ex.ToString())
		{
		}
	}

	public class MemberValueSyntaxError : MemberValueError
	{
		public MemberValueSyntaxError(string line)
			: base("Value Syntax error: " + line)
		{
		}
	}

	/// <summary>
	/// Class to represent a member error as data
	/// </summary>
	public class FieldDataItemError : FieldDataItem
	{
		protected string data;
		public FieldDataItemError(string aName, TypeDescriptor t, MemberValueDataItem x)
			: base(aName, t, x)
		{
		}

		public FieldDataItemError(string aName, TypeDescriptor t, string s)
			: base(aName, t, null)
		{
			data = s;
		}

		/// <summary>
		/// Explicit error text wins. Otherwise the normal value text is used, which is "NULL" for
		/// the string-only constructor because it passes a null value.
		/// </summary>
		protected override string ValueToString()
		{
			if (!string.IsNullOrEmpty(data)) return data;
			return base.ValueToString();
		}
	}

	/// <summary>
	/// Class to represent a member type error as data
	/// </summary>
	public class FieldDataItemUnsupportedTypeError : FieldDataItemError
	{
		public FieldDataItemUnsupportedTypeError(string aName, TypeDescriptor t, string s)
			: base(aName, t, s)
		{
		}

		protected override string ValueToString()
		{
			if (!string.IsNullOrEmpty(data)) return "UNSUPPORTED DATA TYPE: " + data;
			return base.ValueToString();
		}
	}

	/// <summary>
	/// Class to represent a member marked as unserializable as data
	/// </summary>
	public class FieldDataItemUnserializableError : FieldDataItemError
	{
		public FieldDataItemUnserializableError(string aName, TypeDescriptor t)
			: base(aName, t, (string)null)
		{
		}

		protected override string ValueToString()
		{
			return "FIELD MARKED AS UNSERIALIZABLE";
		}
	}

	/// <summary>
	/// Class to represent a member format error as data
	/// </summary>
	public class FieldDataItemFormatError : FieldDataItemError
	{
		public FieldDataItemFormatError(string aName, TypeDescriptor t, string s)
			: base(aName, t, s)
		{
		}

		protected override string ValueToString()
		{
			if (!string.IsNullOrEmpty(data)) return "FORMAT ERROR: " + data;
			return base.ValueToString();
		}
	}

	/// <summary>
	/// Class to represent a member exception error as data
	/// </summary>
	public class FieldDataItemExceptionError : FieldDataItemError
	{
		/// <summary>
		/// Name and type are null, so ToString prints "DATA  {} = EXCEPTION: &lt;exception
		/// text&gt;".
		/// </summary>
		public FieldDataItemExceptionError(Exception ex)
			: base(null, null, ex.ToString())
		{
		}

		protected override string ValueToString()
		{
			if (!string.IsNullOrEmpty(data)) return "EXCEPTION: " + data;
			return base.ValueToString();
		}
	}

	/// <summary>
	/// Class to represent a member value not found error as data
	/// </summary>
	public class FieldDataItemNotFoundError : FieldDataItemError
	{
		protected FieldDataItem notfound;

		public FieldDataItemNotFoundError(FieldDataItem source)
			: base(null, null, (string)null)
		{
			notfound = source;
		}

		/// <summary>
		/// Prints the missing field's own description after the prefix.
		/// </summary>
		protected override string ValueToString()
		{
			if (notfound != null) return "FIELD NOT FOUND: " + notfound.ToString();
			return base.ValueToString();
		}
	}

	/// <summary>
	/// Class to represent an object error as data
	/// </summary>
	public class ErrorObjectDataItem : ObjectDataItem
	{
		public ErrorObjectDataItem(UInt64 id, TypeDescriptor t)
			: base(id, t)
		{
		}

		protected virtual string ErrorPrefix()
		{
			return "ERROR OBJECT";
		}

		/// <summary>
		/// ObjectDataItem does not override ToString, so this gives, for example, "ERROR OBJECT:
		/// OBJECT~7 {&lt;type&gt;}".
		/// </summary>
		public override string ToString()
		{
			return ErrorPrefix() + ": " + base.ToString();
		}
	}
	
	/// <summary>
	/// Class to represent an unsupported object error as data
	/// </summary>
	public class UnsupportedErrorObjectDataItem : ErrorObjectDataItem
	{
		public UnsupportedErrorObjectDataItem(UInt64 id, TypeDescriptor t)
			: base(id, t)
		{
		}

		protected override string ErrorPrefix()
		{
			return "UNSUPPORTED TYPE FOR OBJECT";
		}
	}
	
	/// <summary>
	/// Class to represent an unassigned object error as data
	/// </summary>
	public class UnassignedErrorObjectDataItem : ErrorObjectDataItem
	{
		public UnassignedErrorObjectDataItem(UInt64 id, TypeDescriptor t)
			: base(id, t)
		{
		}

		protected override string ErrorPrefix()
		{
			return "UNASSIGNED";
		}
	}

	/// <summary>
	/// Class to represent a reference not found object error as data
	/// </summary>
	public class ReferenceNotFoundErrorObjectDataItem : ErrorObjectDataItem
	{
		public ReferenceNotFoundErrorObjectDataItem(UInt64 id, TypeDescriptor t)
			: base(id, t)
		{
		}

		protected override string ErrorPrefix()
		{
			return "OBJECT REFERENCE NOT FOUND";
		}
	}

    /// <summary>
    /// Class to represent a not instantiated object error as data
    /// </summary>
    public class NotInstantiatedErrorObjectDataItem : ErrorObjectDataItem
    {
        /// <summary>
        /// Built with ID 0 and a null type. The failed item is kept as source, so ToString prints
        /// that item's own ID and type, and a null item makes ToString throw.
        /// </summary>
        public NotInstantiatedErrorObjectDataItem(ObjectDataItem item)
            : base(0, null)
        {
            source = item;
        }

        protected override string ErrorPrefix()
        {
            return "OBJECT NOT INSTANTIATED";
        }

        public override string ToString()
        {
            return ErrorPrefix() + ": " + source.ToString();
        }
    }

	/// <summary>
	/// Class to represent an exception object error as data
	/// </summary>
	public class ExceptionErrorObjectDataItem : ErrorObjectDataItem
	{
		protected Exception exception;

		public ExceptionErrorObjectDataItem(UInt64 id, TypeDescriptor t, Exception ex)
			: base(id, t)
		{
			exception = ex;
		}

		protected override string ErrorPrefix()
		{
			return "EXCEPTION OBJECT";
		}

		public override string ToString()
		{
			// The exception text replaces the ID and type; a null exception makes this throw.
			return ErrorPrefix() + ": " + exception.ToString();
		}
	} 
	#endregion
}
