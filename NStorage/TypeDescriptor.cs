/*
 * Describes .NET types for the serializer. CreateTypeDescriptor picks a descriptor class from the
 * storage category that Utilities.GetStorageType returns. RealTypeDescriptor and its subclasses
 * parse the type in their constructor into a name and generic-parameter descriptors, and build a
 * BaseTypeRecord lazily in CreateDataRecord, which FullName and callers of TypeRecord depend on.
 * Array descriptors describe their element type recursively, ReferenceTypeDescriptor wraps another
 * descriptor with an ID64, and error descriptors carry a failure text. Equality compares target
 * types and parameter lists, except that error descriptors compare by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace NStorage
{
    /// <summary>
    /// Абстрактное описание типа.
    /// </summary>
    public abstract class TypeDescriptor
    {
        public static TypeDescriptor CreateTypeDescriptor(Type type)
        {
            // A null type gives a null descriptor instead of an exception.
            if (type == null)
            {
                return null;
            }
            Stored s = Utilities.GetStorageType(type);

            switch (s)
            {
                case Stored.Primitive:
                    return new PrimitiveTypeDescriptor(type);
                case Stored.String:
                    // The string descriptor ignores the passed type and always describes
                    // System.String.
                    return new StringTypeDescriptor();
                case Stored.Structured:
                    return new StructuredTypeDescriptor(type);
                case Stored.Array:
                    return new ArrayTypeDescriptor(type);
                case Stored.Stream:
                    return new StreamTypeDescriptor(type);
                default:
                    break;
            }

            // Any category not listed above, such as Stored.Unknown, also yields null, so callers
            // must handle a null descriptor.
            return null; // Тип не определён
        }

        public abstract System.Type TargetType
        {
            get;
        }

        public abstract Stored StorageType
        {
            get;
        }

        public abstract bool HasInternalTypes();
        public abstract List<TypeDescriptor> GetInternalTypes();
        /// <summary>
        /// Counts must match first; then each pair is compared with ==, which recurses into nested
        /// generic arguments. Example: two descriptors with 2 parameters each are equal here only
        /// if both first parameters and both second parameters compare equal. Null entries are
        /// allowed, since == treats two nulls as equal.
        /// </summary>
        protected static bool ParameterEquals(TypeDescriptor t1, TypeDescriptor t2)
        {
            int ps1 = t1.ParameterCount;
            int ps2 = t2.ParameterCount;
            bool ret = ps1 == ps2;
            if (ret)
            {
                for (int i = 0; i < ps1; i++)
                {
                    if (t1.ParameterDescriptors[i] != t2.ParameterDescriptors[i])
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }

        public static bool operator ==(TypeDescriptor t1, TypeDescriptor t2)
        {
            // Casting to object forces reference comparison, so these null checks do not call this
            // operator again.
            if ((object)t1 == null && (object)t2 == null)
            {
                return true;
            }
            else if ((object)t1 == null || (object)t2 == null)
            {
                return false;
            }
            else
            {
                // Two error descriptors are equal when their names match, even if their storage
                // types differ. Two nameless ErrorFormatTypeDescriptor instances are therefore
                // equal.
                if ((t1 is ErrorTypeDescriptor) && (t2 is ErrorTypeDescriptor))
                {
                    return t1.Name == t2.Name;
                }
                else if (t1 is ErrorTypeDescriptor || t2 is ErrorTypeDescriptor)
                {
                    // An error descriptor never equals a real one, even if both describe the same
                    // Type.
                    return false;
                }
                else
                {
                    // ReferenceTypeDescriptor forwards TargetType and ParameterDescriptors, so a
                    // reference compares equal to the descriptor it wraps.
                    return t1.TargetType == t2.TargetType && ParameterEquals(t1, t2);
                }
            }
        }

        public static bool operator !=(TypeDescriptor t1, TypeDescriptor t2)
        {
            return !(t1 == t2);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TypeDescriptor))
            {
                return false;
            }
            // Equals delegates to ==, so it follows exactly the same rules, including those for
            // error descriptors.
            return (TypeDescriptor)obj == this;
        }

        public override int GetHashCode()
        {
            // Hashes the same key that == compares first: the name for error descriptors and the
            // target type otherwise. Equal descriptors therefore hash alike. A null key hashes to
            // 0.
            object key = (this is ErrorTypeDescriptor) ? (object)Name : TargetType;
            return (key == null) ? 0 : key.GetHashCode();
        }

        public abstract List<TypeDescriptor> ParameterDescriptors
        {
            get;
        }

        public abstract int ParameterCount { get; }

        /// <summary>
        /// Краткое имя типа.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Полное имя типа для сериализации. Для большинства классов - полное имя типа.
        /// </summary>
        public abstract string FullName
        {
            get;
        }

        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// Must run before TypeRecord returns anything but null. Implementations cache the record,
        /// so repeated calls are cheap.
        /// </summary>
        public abstract void CreateDataRecord();
        public abstract BaseTypeRecord TypeRecord
        {
            get;
        }
    }

    /// <summary>
    /// Абстрактное описание простого типа: PrimitiveType, StringType/RealType: у них можно задать TargetType.
    /// </summary>
    public abstract class RealTypeDescriptor : TypeDescriptor
    {
        /// <summary>
        /// Type being described; error descriptors may pass null here and then set only a name.
        /// </summary>
        protected System.Type target;
        protected string name;
        /// <summary>
        /// Descriptors of the generic arguments, in declaration order; null for non-generic types.
        /// </summary>
        protected List<TypeDescriptor> parameters;
        /// <summary>
        /// Record cached by CreateDataRecord; stays null until the first call.
        /// </summary>
        protected BaseTypeRecord typeRecord;

        /// <summary>
        /// Gives one descriptor per generic argument, so a type with two arguments yields a
        /// two-element list. An entry is null when CreateTypeDescriptor does not recognize that
        /// argument. A non-generic type yields null, not an empty list.
        /// </summary>
        protected virtual List<TypeDescriptor> GetGenericParameters()
        {
            List<TypeDescriptor> ret = null;
            if (target != null && target.IsGenericType)
            {
                System.Type[] ts = target.GetGenericArguments();
                if (ts != null)
                {
                    ret = new List<TypeDescriptor>();
                    for (int i = 0; i < ts.Length; i++)
                    {
                        ret.Add(TypeDescriptor.CreateTypeDescriptor(ts[i]));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Called from the base constructor, so overrides run before any subclass constructor body.
        /// For example, StructuredTypeDescriptor extracts its fields only after this has finished.
        /// </summary>
        protected virtual void ParseType()
        {
            if (target == null)
            {
                return;
            }

            name = Utilities.ExtractTypeName(target);
            parameters = GetGenericParameters();
        }

        /// <summary>
        /// Builds each parameter's record before reading its full string, giving one string per
        /// parameter in order. Returns null when there are no parameters.
        /// </summary>
        protected virtual List<string> GetParameterStrings()
        {
            List<string> params_strs = null;
            if (parameters != null && parameters.Count > 0)
            {
                params_strs = new List<string>();

                for (int i = 0; i < parameters.Count; i++)
                {
                    TypeDescriptor td = parameters[i];
                    td.CreateDataRecord();
                    params_strs.Add(td.TypeRecord.GetFullString());
                }
            }
            return params_strs;
        }

        // Создание записи текущего типа из готовых на основании информации, полученной из класса-потомка
        protected virtual BaseTypeRecord GetDataRecord()
        {
            // The record combines this type's name with the full strings of its parameters, which
            // are built first.
            List<string> params_strs = GetParameterStrings();

            return new TypeDataRecord(name, params_strs);
        }

        public override void CreateDataRecord()
        {
            // The record is built once. Later changes to name or parameters are not reflected in
            // it.
            if (typeRecord == null)
            {
                typeRecord = GetDataRecord();
            }
        }

        public RealTypeDescriptor(System.Type t)
        {
            target = t;

            // Parsing happens during construction, so Name and ParameterDescriptors are ready as
            // soon as the constructor returns.
            ParseType();
        }

        /// <summary>
        /// Определяемый дескриптором тип.
        /// </summary>
        public override System.Type TargetType
        {
            get { return target; }
        }

        public override bool HasInternalTypes()
        {
            return (parameters != null && parameters.Count > 0);
        }

        public override List<TypeDescriptor> GetInternalTypes()
        {
            // Returns the internal list itself, not a copy.
            return parameters;
        }

        public override List<TypeDescriptor> ParameterDescriptors
        {
            get
            {
                return parameters;
            }
        }

        public override int ParameterCount
        {
            get
            {
                if (parameters == null)
                {
                    // A non-generic type counts as having 0 parameters, so two non-generic
                    // descriptors pass ParameterEquals.
                    return 0;
                }
                return parameters.Count;
            }
        }

        public override string Name
        {
            get { return name; }
        }

        public override string FullName
        {
            get
            {
                // Builds the record on demand, so FullName can be read before CreateDataRecord has
                // been called.
                CreateDataRecord();
                return typeRecord.GetFullString();
            }
        }

        public override BaseTypeRecord TypeRecord
        {
            get
            {
                // Null until CreateDataRecord or FullName has run.
                return typeRecord;
            }
        }
    }

    /// <summary>
    /// Дескриптор примитивного типа - с параметрами или без параметров.
    /// </summary>
    public class PrimitiveTypeDescriptor : RealTypeDescriptor
    {
        public PrimitiveTypeDescriptor(System.Type t)
            : base(t)
        {
        }

        public override Stored StorageType
        {
            get { return Stored.Primitive; }
        }
    }

    /// <summary>
    /// Дескриптор типа строки.
    /// </summary>
    public class StringTypeDescriptor : RealTypeDescriptor
    {
        public StringTypeDescriptor()
            : base(typeof(string))
        {
        }

        /// <summary>
        /// Uses the plain Name of System.String and sets no parameters, skipping the base parsing.
        /// </summary>
        protected override void ParseType()
        {
            if (target == null)
            {
                return;
            }

            name = target.Name;
        }

        public override bool HasInternalTypes()
        {
            return false;
        }

        public override Stored StorageType
        {
            get { return Stored.String; }
        }

        /// <summary>
        /// A string record never carries parameter strings.
        /// </summary>
        protected override BaseTypeRecord GetDataRecord()
        {
            return new TypeDataRecord(name, null);
        }
    }

    public class StructuredTypeDescriptor : RealTypeDescriptor
    {
        protected Dictionary<string, FieldInfo> fields;
        /// <summary>
        /// Maps each field's storage name, taken from Utilities.GetMemberName, to its FieldInfo.
        /// When two fields produce the same name, the first one in the list from GetAllFields is
        /// kept and later ones are dropped. A null target leaves fields null, so FieldCount reports
        /// 0.
        /// </summary>
        protected virtual void ExtractDataMembers()
        {
            fields = null;
            if (target != null)
            {
                fields = new Dictionary<string, FieldInfo>();
                List<FieldInfo> fis;
                int size = Utilities.GetAllFields(target, out fis);
                if (size > 0)
                {
                    for (int i = 0; i < size; i++)
                    {
                        string nm = Utilities.GetMemberName(fis[i]);
                        if (!fields.ContainsKey(nm))
                        {
                            fields.Add(nm, fis[i]);
                        }
                    }
                }
            }
        }

        public StructuredTypeDescriptor(System.Type t)
            : base(t)
        {
            // Runs after ParseType, which the base constructor has already called.
            ExtractDataMembers();
        }

        public override Stored StorageType
        {
            get { return Stored.Structured; }
        }

        public Dictionary<string, FieldInfo> Fields
        {
            get
            {
                return fields;
            }
        }

        public int FieldCount
        {
            get
            {
                if (fields == null)
                {
                    return 0;
                }
                return fields.Count;
            }
        }
    }

    /// <summary>
    /// Дескриптор односвязного массива или динамического списка
    /// </summary>
    public class ArrayTypeDescriptor : RealTypeDescriptor
    {
        /// <summary>
        /// Descriptor of the element type, built during ParseType inside the base constructor.
        /// </summary>
        protected TypeDescriptor elementType;
        protected ArrayType atype;
        protected ElementType aetype;
        protected int rank;
        public ArrayTypeDescriptor(System.Type t)
            : base(t)
        {
        }

        /// <summary>
        /// Splits the array type into element type, rank and ArrayType. It then describes the
        /// element, builds the element's record, and forms the name from the element's full string
        /// followed by the index notation from GetArrayIndexes. The base parsing is not called, so
        /// parameters stays null for arrays. An array of arrays recurses through
        /// CreateTypeDescriptor.
        /// </summary>
        protected override void ParseType()
        {
            if (target == null)
            {
                return;
            }

            System.Type et;
            Utilities.GetArrayType(target, out et, out rank, out atype);
            

            // The element type must be one that CreateTypeDescriptor recognizes, because its
            // descriptor is used on the very next lines.
            elementType = TypeDescriptor.CreateTypeDescriptor(et);
            elementType.CreateDataRecord(); // записи для его типа с готовностью для write
            aetype = Utilities.StorageToArrayElementType(elementType.StorageType);
            // The element's record has to exist at this point, because its full string becomes the
            // start of the array's name.
            name = elementType.TypeRecord.GetFullString() + Utilities.GetArrayIndexes(rank, atype);
        }

        /// <summary>
        /// Дескриптор первичного типа элемента массива.
        /// </summary>
        public TypeDescriptor ElementTypeDescriptor
        {
            get
            {
                return elementType;
            }
        }

        public ArrayType ArrayType
        {
            get
            {
                return atype;
            }
        }

        public ElementType ElementType
        {
            get
            {
                return aetype;
            }
        }

        public int ArrayRank
        {
            get
            {
                return rank;
            }
        }

        public override bool HasInternalTypes()
        {
            // Always true, because the element type counts as an internal type even when there are
            // no generic parameters.
            return true;
        }

        public override List<TypeDescriptor> GetInternalTypes()
        {
            // Within these classes parameters is never set for arrays, so this is null and the
            // result is a new one-element list holding the element descriptor.
            List<TypeDescriptor> ret = base.GetInternalTypes();
            if (ret == null)
            {
                ret = new List<TypeDescriptor>();
            }
            ret.Add(elementType);

            return ret;
        }

        public override Stored StorageType
        {
            get { return Stored.Array; }
        }

        protected override BaseTypeRecord GetDataRecord()
        {
            elementType.CreateDataRecord(); // Готовим запись для типа
            // The name already carries the element's full string, so no parameter strings are
            // added.
            return new TypeDataRecord(name, null);
        }
    }

    /// <summary>
    /// Дескриптор потокового типа.
    /// </summary>
    public class StreamTypeDescriptor : RealTypeDescriptor
    {
        public StreamTypeDescriptor(System.Type t)
            : base(t)
        {
        }

        public override Stored StorageType
        {
            get { return Stored.Stream; }
        }
    }

    /// <summary>
    /// Wraps another descriptor together with an ID64. Every descriptive member forwards to the
    /// wrapped descriptor, falling back to null, 0, Unknown or "NULL" when nothing is wrapped. Only
    /// the record differs: it is a TypeReferenceRecord built from the id and the wrapped
    /// descriptor's record.
    /// </summary>
    public class ReferenceTypeDescriptor : TypeDescriptor
    {
        protected TypeDescriptor reference;
        protected ID64 typeid;
        protected BaseTypeRecord refRecord;
        public override System.Type TargetType
        {
            get
            {
                if (reference != null)
                {
                    return reference.TargetType;
                }
                return null;
            }
        }

        public override Stored StorageType
        {
            get
            {
                if (reference != null)
                {
                    return reference.StorageType;
                }
                return Stored.Unknown;
            }
        }

        public override bool HasInternalTypes()
        {
            return (reference != null && reference.HasInternalTypes());
        }

        public override List<TypeDescriptor> GetInternalTypes()
        {
            if (reference != null)
            {
                return reference.GetInternalTypes();
            }
            return null;
        }

        public override List<TypeDescriptor> ParameterDescriptors
        {
            get
            {
                if (reference != null)
                {
                    return reference.ParameterDescriptors;
                }
                return null;
            }
        }

        public override int ParameterCount
        {
            get
            {
                if (reference != null)
                {
                    return reference.ParameterCount;
                }
                return 0;
            }
        }

        public override string Name
        {
            get
            {
                if (reference != null)
                {
                    return reference.Name;
                }
                return null;
            }
        }

        public override string FullName
        {
            get
            {
                if (reference != null)
                {
                    return reference.FullName;
                }
                return "NULL";
            }
        }

        /// <summary>
        /// The wrapped descriptor's record is built first because TypeReferenceRecord takes it. The
        /// result is cached, and it stays null when no descriptor is wrapped.
        /// </summary>
        public override void CreateDataRecord()
        {
            if (reference != null)
            {
                if (refRecord == null)
                {
                    reference.CreateDataRecord();
                    refRecord = new TypeReferenceRecord(typeid, reference.TypeRecord);
                }
            }
        }

        public override BaseTypeRecord TypeRecord
        {
            get
            {
                return refRecord;
            }
        }

        public ReferenceTypeDescriptor(TypeDescriptor refType, ID64 tid)
        {
            reference = refType;
            typeid = tid;
        }

        public ID64 TypeID
        {
            get
            {
                return typeid;
            }
        }

        public TypeDescriptor Reference
        {
            get
            {
                return reference;
            }
        }

        public override string ToString()
        {
            // Unlike FullName, which forwards to the wrapped descriptor, ToString prints the
            // reference record itself, building it first if needed.
            CreateDataRecord();
            if (refRecord != null)
            {
                return refRecord.ToString();
            }
            return "NULL";
        }
    }

    /// <summary>
    /// Описание ошибочного типа
    /// </summary>
    public abstract class ErrorTypeDescriptor : RealTypeDescriptor
    {
        /// <summary>
        /// Defaults to Unknown in the constructor; subclasses replace it when they know the
        /// category.
        /// </summary>
        protected Stored storageType;
        protected string error;
        protected abstract string GetPrefix();

        /// <summary>
        /// The type goes to the base constructor, so ParseType runs on it. With a null type the
        /// name stays null until the subclass sets it.
        /// </summary>
        public ErrorTypeDescriptor(System.Type t, string description)
            : base(t)
        {
            storageType = Stored.Unknown;
            error = description;
        }

        public override Stored StorageType
        {
            get { return storageType; }
        }

        public override string ToString()
        {
            // Example: a TypeNotFoundDescriptor named "Foo" prints "Type not found: Foo". With an
            // error text "x", the line becomes "<prefix>: <name> (x)".
            string descr = string.Empty;
            if (!string.IsNullOrEmpty(error))
            {
                descr = " (" + error + ")";
            }
            return GetPrefix() + ": " + name + descr;
        }
    }

    public class ErrorFormatTypeDescriptor : ErrorTypeDescriptor
    {
        public ErrorFormatTypeDescriptor(string description)
            : base(null, description)
        {
            storageType = Stored.Unknown;
        }

        protected override string GetPrefix()
        {
            return "Type Format Error";
        }
    }

    public class UnsupportedTypeDescriptor : ErrorTypeDescriptor
    {
        public UnsupportedTypeDescriptor(System.Type t, string description)
            : base(t, description)
        {
            // Keeps the real type, so the base parsing fills the name and generic parameters from
            // it, and the storage category is the real one rather than Unknown.
            storageType = Utilities.GetStorageType(t);
        }

        protected override string GetPrefix()
        {
            return "Unsupported Type";
        }
    }

    public class TypeNotFoundDescriptor : ErrorTypeDescriptor
    {
        public TypeNotFoundDescriptor(string t, Stored st)
            : base(null, null)
        {
            // No Type object exists here, so both the storage category and the name come from the
            // arguments.
            storageType = st;
            name = t;
        }

        protected override string GetPrefix()
        {
            return "Type not found";
        }
    }

    public class TypeExceptionDescriptor : ErrorTypeDescriptor
    {
        /// <summary>
        /// ex must not be null; its full ToString text, including the stack trace, becomes the
        /// error description.
        /// </summary>
        public TypeExceptionDescriptor(string t, Exception ex)
            : base(null, ex.ToString())
        {
            name = t;
        }
        protected override string GetPrefix()
        {
            return "Exception";
        }
    }
}
