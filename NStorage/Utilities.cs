/*
 * Reflection and text helpers for a line-based storage format. The reflection half decides which
 * members of a type are stored: base-class members first, fields not marked NonSerialized, and
 * public read-write properties, excluding delegates, pointers and interop-derived types. It also
 * sorts types into storage kinds and array shapes. The parsing half recognises block headers,
 * OBJECT and TYPE heads, member lines, value lines and one-character delimiters, each returning
 * false and reset outputs on a mismatch. The stream helpers move raw payloads between text lines
 * by repositioning the StreamReader's base stream, using its private counters read by reflection
 * in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Text;

namespace NStorage
{
    public static class Utilities
    {
        /// <summary>
        /// Filled once by the static constructor; TypeNotSupported looks types up here, so it
        /// reflects only assemblies loaded when Utilities was first touched.
        /// </summary>
        static List<Type> unserializableTypes;

        /// <summary>
        /// Starts from every type in the System.Runtime.InteropServices namespace of the assembly
        /// defining Int32, then adds any type in any loaded assembly with one of those somewhere in
        /// its base chain. Because the whole chain is walked, a descendant is caught whatever order
        /// types are visited in, and the Contains check keeps entries unique.
        /// </summary>
        static List<Type> GetSystemUnserializable()
        {
            var result = new List<Type>();

            var asms = new Assembly[] { Assembly.GetAssembly(typeof(Int32)) };
            Type[] types;

            foreach (var p in asms)
            {
                types = p.GetTypes();

                var filter = "System.Runtime.InteropServices";

                for (int i = 0; i < types.Length; i++)
                    if (types[i].Namespace == filter)
                        result.Add(types[i]);
            }

            var appAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            for (int i = 0; i < appAssemblies.Length; i++)
                try
                {
                    types = appAssemblies[i].GetTypes();

                    for (int ti = 0; ti < types.Length; ti++)
                    {
                        Type t = types[ti];
                        for (var bt = t.BaseType; bt != null && bt != typeof(object); bt = bt.BaseType)
                            if (result.Contains(bt) && !result.Contains(t))
                            {
                                result.Add(t);
                                break;
                            }
                    }
                }
                catch (Exception)
                { }

            return result;
        }

        static readonly Type StreamReaderType = typeof(StreamReader);
        static readonly FieldInfo StreamReaderCharLenField;
        static readonly FieldInfo StreamReaderCharPosField;
        static readonly FieldInfo StreamReaderByteLenField;
        static readonly FieldInfo StreamReaderBytePosField;

        /// <summary>
        /// Each StreamReader counter is looked up under two names, without and with a leading
        /// underscore; if neither exists the handle stays null and GetValue in the stream helpers
        /// throws NullReferenceException.
        /// </summary>
        static Utilities()
        {
            StreamReaderCharLenField = StreamReaderType.GetField("charLen", BindingFlags.NonPublic | BindingFlags.Instance) ?? StreamReaderType.GetField("_charLen", BindingFlags.NonPublic | BindingFlags.Instance);
            StreamReaderCharPosField = StreamReaderType.GetField("charPos", BindingFlags.NonPublic | BindingFlags.Instance) ?? StreamReaderType.GetField("_charPos", BindingFlags.NonPublic | BindingFlags.Instance);
            StreamReaderByteLenField = StreamReaderType.GetField("byteLen", BindingFlags.NonPublic | BindingFlags.Instance) ?? StreamReaderType.GetField("_byteLen", BindingFlags.NonPublic | BindingFlags.Instance);
            StreamReaderBytePosField = StreamReaderType.GetField("bytePos", BindingFlags.NonPublic | BindingFlags.Instance) ?? StreamReaderType.GetField("_bytePos", BindingFlags.NonPublic | BindingFlags.Instance);

            unserializableTypes = new List<Type>();

            var systemUns = GetSystemUnserializable();
            unserializableTypes.AddRange(systemUns);
        }

        /// <summary>
        /// Returns false for subclasses of Delegate, Exception, Attribute or EventHandler.
        /// IsSubclassOf excludes the type itself, so typeof(Exception) passed directly still
        /// returns true.
        /// </summary>
        public static bool NeededForSerialization(Type t)
        {
            bool result = true;
            if (t.IsSubclassOf(typeof(Delegate)))
                result = false;
            else if (t.IsSubclassOf(typeof(Exception)))
                result = false;
            else if (t.IsSubclassOf(typeof(Attribute)))
                result = false;
            else if (t.IsSubclassOf(typeof(EventHandler)))
                result = false;
            return result;
        }

        /// <summary>
        /// Collects only fields and properties declared on this exact type, public or not, so
        /// backing fields are included and inherited members are left to GetAllTypeDataMembers.
        /// members is null only when GetMembers returns nothing; otherwise it is a list, possibly
        /// empty, whose size equals the returned count.
        /// </summary>
        public static int GetTypeDataMembers(Type type, out List<MemberInfo> members)
        {
            var count = 0;
            members = null;

            var info = type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            if (info != null && info.Length > 0)
            {
                members = new List<MemberInfo>();

                for (int i = 0; i < info.Length; i++)
                {
                    var m = info[i].MemberType;
                    if (m == MemberTypes.Field || m == MemberTypes.Property)
                    {
                        members.Add(info[i]);

                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Walks from target up to, but not including, object and inserts each level's members as a
        /// block at the front, so base-class members come first and each level keeps its
        /// declaration order. Example: A declares x and B : A declares y; visiting B gives [y],
        /// then A inserts x at 0, giving [x, y]. A null type, or no data members at any level,
        /// gives 0 and null.
        /// </summary>
        public static int GetAllTypeDataMembers(Type target, out List<MemberInfo> members)
        {
            var count = 0;
            members = null;

            if (target != null)
                for (Type t = target; t != null && t != typeof(object); t = t.BaseType)
                {
                    List<MemberInfo> tmembers;

                    int n = GetTypeDataMembers(t, out tmembers);

                    if (n > 0)
                    {
                        if (members == null)
                            members = new List<MemberInfo>();

                        // pp restarts at 0 for each level so the whole block lands before the
                        // members already collected from derived types.
                        int pp = 0;

                        for (int i = 0; i < tmembers.Count; i++)
                        {
                            members.Insert(pp, tmembers[i]);
                            pp++;
                        }
                    }
                }

            if (members != null)
                count = members.Count;

            return count;
        }

        /// <summary>
        /// Uses the runtime type of source, so members declared only on a subclass of the static
        /// type are included; null source gives 0 and null.
        /// </summary>
        public static int GetAllDataMembers(object source, out List<MemberInfo> members)
        {
            var count = 0;
            members = null;

            if (source != null)
            {
                var t = source.GetType();

                count = GetAllTypeDataMembers(t, out members);
            }
            return count;
        }

        /// <summary>
        /// Recognises a field whose name starts with '&lt;' and has a later '&gt;', returning the
        /// text between them, e.g. "&lt;Count&gt;k__BackingField" gives "Count"; properties and
        /// other fields return false.
        /// </summary>
        public static bool IsBackingField(MemberInfo info, out string propertyName)
        {
            propertyName = null;

            var field = info as FieldInfo;

            if (field != null)
            {
                var finame = field.Name;

                var l = finame.IndexOf('<');
                var r = finame.IndexOf('>');

                if (l == 0 && r > 0)
                {
                    propertyName = finame.Substring(l + 1, r - l - 1);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lets a backing field be stored under its property's name instead of the bracketed field
        /// name.
        /// </summary>
        public static string GetMemberName(MemberInfo info)
        {
            string propertyname = null;

            if (IsBackingField(info, out propertyname))
                return propertyname;

            return info.Name;
        }

        /// <summary>
        /// Every delegate type is skipped; Delegate itself is not matched because IsSubclassOf
        /// excludes the type itself.
        /// </summary>
        public static bool TypeNotStored(Type type)
        {
            return type.IsSubclassOf(typeof(Delegate));
        }

        public static bool TypeNotSupported(Type type)
        {
            // Pointers, IntPtr, UIntPtr and anything in the interop-derived list cannot be stored.
            return type.IsPointer || type == typeof(IntPtr) || type == typeof(UIntPtr) || unserializableTypes.Contains(type);
        }

        public static bool TypeIsStored(Type type)
        {
            return (!TypeNotStored(type)) && (!TypeNotSupported(type));
        }

        /// <summary>
        /// Keeps fields whose type passes TypeIsStored and that lack the NonSerialized flag; fields
        /// stays null, not empty, when nothing qualifies.
        /// </summary>
        public static int SelectStoredFields(List<MemberInfo> members, out List<FieldInfo> fields)
        {
            var count = 0;
            fields = null;

            if (members != null && members.Count > 0)
            {
                for (int i = 0; i < members.Count; i++)
                {
                    var fi = members[i] as FieldInfo;

                    if (fi != null && TypeIsStored(fi.FieldType) && !fi.IsNotSerialized)
                    {
                        if (fields == null)
                            fields = new List<FieldInfo>();

                        fields.Add(fi);

                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Keeps properties of a storable type whose getter and setter are both public and not
        /// abstract. GetGetMethod and GetSetMethod without arguments return only public accessors,
        /// so a property with a private or missing setter yields null and is skipped; properties
        /// stays null when nothing qualifies.
        /// </summary>
        public static int SelectStoredProperties(List<MemberInfo> members, out List<PropertyInfo> properties)
        {
            var count = 0;
            properties = null;

            if (members != null && members.Count > 0)
            {
                for (int i = 0; i < members.Count; i++)
                {
                    var pi = members[i] as PropertyInfo;

                    if (pi != null && TypeIsStored(pi.PropertyType))
                    {
                        var gm = pi.GetGetMethod();
                        var sm = pi.GetSetMethod();

                        if (gm != null && sm != null)
                            if (gm.IsPublic && sm.IsPublic && !gm.IsAbstract && !sm.IsAbstract)
                            {

                                if (properties == null)
                                    properties = new List<PropertyInfo>();

                                properties.Add(pi);

                                count++;
                            }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Unfiltered counterpart of SelectStoredFields: every field, with no type or NonSerialized
        /// check.
        /// </summary>
        public static int SelectFields(List<MemberInfo> members, out List<FieldInfo> fields)
        {
            var count = 0;
            fields = null;

            if (members != null && members.Count > 0)
            {
                for (int i = 0; i < members.Count; i++)
                {
                    var fi = members[i] as FieldInfo;

                    if (fi != null)
                    {
                        if (fields == null)
                            fields = new List<FieldInfo>();

                        fields.Add(fi);

                        count++;
                    }
                }
            }

            return count;
        }


        /// <summary>
        /// Properties come from an object's runtime type, fields from a Type; both pass through the
        /// base-first member walk and return 0 with a null list when the type has no data members.
        /// </summary>
        public static int GetStoredProperties(object source, out List<PropertyInfo> properties)
        {
            var count = 0;
            properties = null;

            List<MemberInfo> members;

            count = Utilities.GetAllDataMembers(source, out members);

            if (count > 0)
                count = Utilities.SelectStoredProperties(members, out properties);

            return count;
        }

        public static int GetStoredFields(Type target, out List<FieldInfo> fields)
        {
            var count = 0;
            fields = null;

            List<MemberInfo> members;

            count = Utilities.GetAllTypeDataMembers(target, out members);

            if (count > 0)
                count = Utilities.SelectStoredFields(members, out fields);

            return count;
        }

        /// <summary>
        /// Includes NonSerialized fields and fields of delegate or pointer type, unlike
        /// GetStoredFields.
        /// </summary>
        public static int GetAllFields(Type target, out List<FieldInfo> fields)
        {
            var count = 0;
            fields = null;

            List<MemberInfo> members;

            count = Utilities.GetAllTypeDataMembers(target, out members);

            if (count > 0)
                count = Utilities.SelectFields(members, out fields);

            return count;
        }


        /// <summary>
        /// Returns the first property whose name matches exactly, case-sensitively, or null when
        /// the list is null, empty or has no match.
        /// </summary>
        public static PropertyInfo FindProperty(List<PropertyInfo> properties, string name)
        {
            PropertyInfo info = null;

            if (properties != null && properties.Count > 0)
                info = properties.Find((PropertyInfo p) => { return p.Name == name; });

            return info;
        }

        /// <summary>
        /// Cuts a reflection name at its first backtick, e.g. "List`1" becomes "List"; no backtick,
        /// or one at index 0, leaves the name unchanged.
        /// </summary>
        public static void RemoveAfterGeneric(ref string name)
        {
            var paren = name.IndexOf('`');

            if (paren > 0)
                name = name.Substring(0, paren);
        }

        /// <summary>
        /// Cuts at the first '+', which reflection puts between a declaring type and its nested
        /// type, e.g. "Outer+Inner" becomes "Outer".
        /// </summary>
        public static void RemoveAfterNested(ref string name)
        {
            var paren = name.IndexOf('+');

            if (paren > 0)
                name = name.Substring(0, paren);
        }

        /// <summary>
        /// Splits a trailing bracket suffix off a type name by scanning backwards from the final
        /// ']'. count is the bracket depth: ']' raises it, '[' lowers it, commas are skipped, and
        /// idx records each '[' that closes a group. Any other character, deeper nesting or an
        /// unmatched '[' stops the scan. Example: "Int32[,][]" scans ']' '[' ']' ',' '[' and stops
        /// at '2', giving etype "Int32" and indexes "[,][]". A name of brackets only leaves etype
        /// null but returns true.
        /// </summary>
        public static bool ExtractArrayIndexes(string name, out string etype, out string indexes)
        {
            etype = null;
            indexes = null;

            bool result = false;

            if (!string.IsNullOrEmpty(name) && name.Length >= 2)
            {
                var p = name.Length - 1;
                if (name[p] == ']')
                {
                    int idx = -1;
                    int count = 1;

                    for (int i = p - 1; i >= 0; i--)
                    {
                        if (name[i] == ',')
                            continue;

                        if (name[i] == '[')
                            count--;
                        else if (name[i] == ']')
                            count++;
                        else
                            break;

                        if (count >= 2 || count < 0)
                            break;

                        if (count == 0)
                            idx = i;
                    }

                    if (idx >= 0)
                    {
                        indexes = name.Substring(idx);

                        if (idx > 0)
                            etype = name.Substring(0, idx);

                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Regular rank 3 gives "[,,]" and Irregular rank 2 gives "[][]"; a rank of 0 or less gives
        /// an empty string without checking the array type.
        /// </summary>
        public static string GetArrayIndexes(int rank, ArrayType at)
        {
            var result = String.Empty;

            if (rank > 0)
            {
                switch (at)
                {
                    case ArrayType.Regular:
                        result += '[';

                        for (int i = 2; i <= rank; i++)
                            result += ',';

                        result += ']';
                        break;

                    case ArrayType.Irregular:

                        for (int i = 1; i <= rank; i++)
                        {
                            result += '[';
                            result += ']';
                        }
                        break;

                    default:
                        throw new ArgumentException("Unsupported array type " + at.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Reads text in the forms GetArrayIndexes builds. A comma after position 0 means one
        /// multidimensional group: "[,,]" gives rank 3 Regular, and anything but commas between the
        /// outer brackets fails. Otherwise the text must be repeated "[]" pairs: "[][]" has p = 3,
        /// so pairs 0 and 1 are checked, rank 2 Irregular, while "[]" alone is rank 1 Regular.
        /// Mixed forms such as "[,][]" return false.
        /// </summary>
        public static bool GetArrayType(string indexes, out int rank, out ArrayType aType)
        {
            rank = -1;
            aType = ArrayType.Unknown;

            bool result = false;

            if (!string.IsNullOrEmpty(indexes) && indexes.Length >= 2)
            {
                var p = indexes.Length - 1;
                var comma = indexes.IndexOf(',');

                if (comma > 0)
                {
                    result = indexes[0] == '[' && indexes[p] == ']';

                    if (result)
                    {
                        rank = 1;

                        for (int i = 1; i < p; i++)
                        {
                            if (indexes[i] == ',')
                                rank++;
                            else
                            {
                                result = false;
                                break;
                            }
                        }

                        if (result)
                            aType = ArrayType.Regular;
                    }
                }
                else
                {
                    // An odd last index means an even length that divides into whole "[]" pairs; p
                    // then becomes the index of the last pair.
                    result = p % 2 == 1;

                    if (result)
                    {
                        p = p / 2;

                        rank = 0;

                        for (int i = 0; i <= p; i++)
                        {
                            if (indexes[2 * i] == '[' && indexes[2 * i + 1] == ']')
                                rank++;
                            else
                            {
                                result = false;
                                break;
                            }
                        }

                        if (result)
                        {
                            if (rank > 1)
                                aType = ArrayType.Irregular;
                            else
                                aType = ArrayType.Regular;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Regular makes one multidimensional array of the given rank; Irregular wraps the element
        /// type rank times, e.g. Int32 with rank 2 gives Int32[][]. An Irregular rank below 1 runs
        /// no iterations and returns null, and Unknown throws.
        /// </summary>
        public static Type GenerateArrayType(int rank, ArrayType aType, Type eType)
        {
            Type type = null;

            switch (aType)
            {
                case ArrayType.Regular:
                    type = eType.MakeArrayType(rank);
                    break;

                case ArrayType.Irregular:
                    var et = eType;

                    for (int i = 1; i <= rank; i++)
                    {
                        type = et.MakeArrayType();
                        et = type;
                    }
                    break;

                default:
                    throw new NotImplementedException("Generate array type: " + aType);
            }

            return type;
        }

        /// <summary>
        /// Produces the stored type name. Object and System types use the short name, others the
        /// full name; nested types are cut at '+' and rejoined with '.', generic names lose the
        /// backtick suffix, and arrays take their element's name, so no brackets appear. Example:
        /// System.Environment+SpecialFolder gives "Environment+SpecialFolder", cut to
        /// "Environment", then ".SpecialFolder" is appended.
        /// </summary>
        public static string ExtractTypeName(Type type)
        {
            if (type == null)
                return null;

            var result = String.Empty;

            if (type == typeof(object) || type.Namespace == "System")
                result = type.IsNested ? type.FullName.Substring(type.Namespace.Length + 1) : type.Name;
            else
                result = type.FullName;

            if (type.IsNested)
                RemoveAfterNested(ref result);

            // A constructed generic's full name carries its arguments after the backtick, so
            // cutting there leaves the open name such as "System.Collections.Generic.List".
            if (type.IsGenericType)
                RemoveAfterGeneric(ref result);
            else if (Utilities.IsArray(type))
            {
                var elemtype = type.GetElementType();

                if (elemtype != null)
                    result = Utilities.ExtractTypeName(elemtype);
            }

            if (type.IsNested)
                result += '.' + type.Name;

            return result;
        }

        /// <summary>
        /// Strips one outer pair when value starts with opening and ends with closing, e.g.
        /// "&lt;a&gt;" becomes "a"; null, shorter or unmatched values stay as they are and false is
        /// returned.
        /// </summary>
        public static bool DeleteEnclosePair(char opening, char closing, ref string value)
        {
            bool result = !string.IsNullOrEmpty(value) && value.Length >= 2 && value[0] == opening && value[value.Length - 1] == closing;

            if (result)
                value = value.Substring(1, value.Length - 2);

            return result;
        }

        /// <summary>
        /// Repeats the strip while it applies, so "((x))" becomes "x"; true if at least one pair
        /// was removed.
        /// </summary>
        public static bool DeleteAllEnclosePairs(char opening, char closing, ref string value)
        {
            var result = false;

            while (Utilities.DeleteEnclosePair(opening, closing, ref value))
                result = true;

            return result;
        }

        /// <summary>
        /// Splits at separator only at bracket depth 0, so nested parameter lists stay whole. idxs
        /// holds separator positions framed by the sentinels -1 and value.Length, and each piece
        /// lies between neighbouring entries. Example: "Int32:Dictionary&lt;String:Int32&gt;" with
        /// ':' '&lt;' '&gt;' splits only at index 5, giving "Int32" and
        /// "Dictionary&lt;String:Int32&gt;". Empty input yields one empty string, and adjacent
        /// separators yield empty entries.
        /// </summary>
        public static string[] SplitMultilevel(string value, char separator, char opening, char closing)
        {
            string[] result = null;

            var idxs = new List<int>();

            idxs.Add(-1);

            int count = 0;

            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == opening)
                    count++;
                else if (value[i] == closing)
                    count--;
                else if (value[i] == separator && count == 0)
                    idxs.Add(i);
            }

            idxs.Add(value.Length);

            result = new string[idxs.Count - 1];

            for (int i = 0; i < result.Length; i++)
            {
                var len = idxs[i + 1] - idxs[i] - 1;

                if (len > 0)
                    result[i] = value.Substring(idxs[i] + 1, len);
                else
                    result[i] = String.Empty;
            }

            return result;
        }

        public static bool IsNullable(Type t, out Type vtype)
        {
            vtype = null;

            // Only the Name "Nullable`1" is compared, so any generic type with that name matches;
            // vtype is its first generic argument.
            bool result = typeof(Nullable<>).Name == t.Name;

            if (result)
                vtype = t.GetGenericArguments()[0];

            return result;
        }

        /// <summary>
        /// A nullable of a primitive, an enum or a Types.Primitives entry also counts, through the
        /// recursive check on the underlying type.
        /// </summary>
        public static bool IsPrimitiveType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || Types.Primitives.Contains(t))
                return true;

            Type vt;
            return Utilities.IsNullable(t, out vt) && Utilities.IsPrimitiveType(vt);
        }

        public static bool IsArray(Type type)
        {
            // typeof(Array) itself counts as an array, as do concrete array types.
            return type.IsArray || type == typeof(Array);
        }

        public static bool IsStream(Type type)
        {
            return typeof(Stream).IsAssignableFrom(type);
        }

        /// <summary>
        /// Any value type other than enums and CLR primitives, so decimal or DateTime also pass
        /// here.
        /// </summary>
        public static bool IsStruct(Type type)
        {
            return type.IsValueType && !type.IsEnum && !type.IsPrimitive;
        }

        /// <summary>
        /// A nullable is judged by its underlying type, so int? is not structured while a nullable
        /// struct is.
        /// </summary>
        public static bool IsStructured(Type type)
        {
            bool result;
            Type vt;

            if (Utilities.IsNullable(type, out vt))
                result = Utilities.IsStructured(vt);
            else
                result = type.IsClass || Utilities.IsStruct(type) || type.IsInterface;

            return result;
        }

        /// <summary>
        /// A multidimensional array keeps the rank from GetArrayRank and stays Regular. A rank-1
        /// array whose elements are arrays counts as jagged, each nesting level adding one to rank
        /// until a non-array element is reached. Example: Int32[][][] gives Int32, rank 3,
        /// Irregular; Int32[,] gives Int32, rank 2, Regular.
        /// </summary>
        public static void GetArrayType(Type type, out Type etype, out int rank, out ArrayType atype)
        {
            atype = ArrayType.Regular;

            etype = type.GetElementType();

            rank = type.GetArrayRank();

            if (rank == 1)
                while (Utilities.IsArray(etype))
                {
                    atype = ArrayType.Irregular;
                    rank++;
                    etype = etype.GetElementType();
                }
        }

        /// <summary>
        /// new int[2,3] gives {2, 3}; a jagged array reports only its outer length, and null input
        /// gives null.
        /// </summary>
        public static int[] GetArrayDimensions(Array x)
        {
            int[] dims = null;

            if (x != null)
            {
                dims = new int[x.Rank];

                for (int i = 0; i < dims.Length; i++)
                    dims[i] = x.GetLength(i);
            }

            return dims;
        }

        /// <summary>
        /// The order matters: string, arrays and streams are classes too and would otherwise be
        /// reported as Structured; null or anything unmatched gives Unknown.
        /// </summary>
        public static Stored GetStorageType(Type t)
        {
            if (t != null)
            {
                if (t == typeof(string))
                    return Stored.String;
                else if (Utilities.IsPrimitiveType(t))
                    return Stored.Primitive;
                else if (Utilities.IsArray(t))
                    return Stored.Array;
                else if (Utilities.IsStream(t))
                    return Stored.Stream;
                else if (Utilities.IsStructured(t))
                    return Stored.Structured;
            }

            return Stored.Unknown;
        }

        /// <summary>
        /// Arrays, streams and Unknown all map to Unknown.
        /// </summary>
        public static ElementType StorageToArrayElementType(Stored st)
        {
            switch (st)
            {
                case Stored.Primitive:
                    return ElementType.Value;

                case Stored.String:
                case Stored.Structured:
                    return ElementType.Reference;
            }

            return ElementType.Unknown;
        }

        /// <summary>
        /// "NULL" is the same text StringToPrimitive reads back as null; IConvertible values use
        /// the invariant culture so stored text does not depend on the machine's locale.
        /// </summary>
        public static string PrimitiveToString(object value)
        {
            if (value == null)
                return "NULL";

            var ic = value as IConvertible;

            if (ic != null)
                return ic.ToString(CultureInfo.InvariantCulture);

            return value.ToString();
        }

        public static Enum StringToEnum(string value, Type t)
        {
            // Enum.Parse here is case-sensitive and throws for text that is neither a member name
            // nor a number.
            return (Enum)Enum.Parse(t, value);
        }

        /// <summary>
        /// Empty text and "NULL" give null. Enums parse by name, IConvertible types go through
        /// Convert.ChangeType with the invariant culture, and Nullable&lt;T&gt;, which does not
        /// implement IConvertible, reaches the last branch and recurses with T. Any other type
        /// throws NotImplementedException, and ChangeType's own format errors propagate.
        /// </summary>
        public static object StringToPrimitive(string value, Type t)
        {
            if (string.IsNullOrEmpty(value) || value == "NULL")
                return null;
            else if (t.IsEnum)
                return Utilities.StringToEnum(value, t);
            else if (t.GetInterface(typeof(IConvertible).Name) != null)
            {
                return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            }
            else
            {
                Type vt;
                if (Utilities.IsNullable(t, out vt))
                    return Utilities.StringToPrimitive(value, vt);
            }

            throw new NotImplementedException("String to primitive type conversion " + t.Name);
        }

        /// <summary>
        /// Any exception, in parsing or in SetValue, is swallowed and reported only as false.
        /// </summary>
        public static bool SetPrimitivePropertyValue(object target, PropertyInfo info, string value)
        {
            bool result = false;

            try
            {
                var v = Utilities.StringToPrimitive(value, info.PropertyType);
                info.SetValue(target, v, null);

                result = true;
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        public static bool IsEmptyLine(string line)
        {
            return string.IsNullOrWhiteSpace(line);
        }

        /// <summary>
        /// Matches "[CONSTRAINT:name]" split at the first colon, e.g. "[BLOCK:Data]" gives "BLOCK"
        /// and "Data". The minimum length of 5 and the colon bounds keep both parts non-empty;
        /// later colons stay in the name.
        /// </summary>
        public static bool IsBlockConstraint(string line, out string constraint, out string name)
        {
            constraint = null;
            name = null;

            bool result = !string.IsNullOrEmpty(line);
            if (result)
            {
                var n = line.Length;

                result = n >= 5;

                if (result)
                {
                    result = line[0] == '[' && line[n - 1] == ']';

                    if (result)
                    {
                        var idx = line.IndexOf(':');

                        result = idx >= 2 && idx < n - 2;

                        if (result)
                        {
                            constraint = line.Substring(1, idx - 1);
                            name = line.Substring(idx + 1, n - idx - 2);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Keywords are compared exactly and case-sensitively, so "block" does not start a block.
        /// </summary>
        public static bool IsBlockBegin(string constraint)
        {
            return constraint == "BLOCK";
        }

        public static bool IsBlockEnd(string constraint)
        {
            return constraint == "BLOCKEND";
        }

        /// <summary>
        /// Splits at the first '=' with both sides non-empty: "size=10" gives "size" and "10", and
        /// "a=b=c" gives value "b=c".
        /// </summary>
        public static bool IsValueString(string line, out string name, out string value)
        {
            name = null;
            value = null;

            bool result = !string.IsNullOrEmpty(line);

            if (result)
            {
                var n = line.Length;

                result = n >= 3;

                if (result)
                {
                    var idx = line.IndexOf('=');

                    result = idx > 0 && idx < n - 1;

                    if (result)
                    {
                        name = line.Substring(0, idx);
                        value = line.Substring(idx + 1, n - idx - 1);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parses "KEYWORD~id&lt;separator&gt;type", e.g. "OBJECT~12:MyType" gives id "12" and type
        /// "MyType". The first separator must lie after '~'; if angle brackets appear, '&lt;' must
        /// follow it and precede '&gt;', so a separator inside a generic argument list is never the
        /// split point. id is empty when the separator directly follows '~'.
        /// </summary>
        public static bool IsNumberedString(string line, string keyword, char separator, out string id, out string type)
        {
            id = null;
            type = null;

            bool result = !string.IsNullOrEmpty(line);

            if (result)
            {
                result = line.StartsWith(keyword + '~');

                if (result)
                {
                    int kl = keyword.Length;

                    int idx = line.IndexOf(separator);

                    int l = line.IndexOf('<');
                    int r = line.IndexOf('>');

                    result = idx > kl && ((l < 0 && r < 0) || (l > idx && r > l));

                    if (result)
                    {
                        int n = line.Length;

                        id = line.Substring(kl + 1, idx - kl - 1);
                        type = line.Substring(idx + 1, n - idx - 1);
                    }
                }
            }

            return result;
        }

        public static bool IsObjectString(string line, out string id, out string type)
        {
            return IsNumberedString(line, "OBJECT", ':', out id, out type);
        }

        /// <summary>
        /// Type heads use '=', e.g. "TYPE~3=Dictionary&lt;String:Int32&gt;", whose type text has
        /// TypeDataRecord's shape.
        /// </summary>
        public static bool IsTypeString(string line, out string id, out string type)
        {
            return IsNumberedString(line, "TYPE", '=', out id, out type);
        }

        /// <summary>
        /// Reads the "TYPE~id" text TypeReferenceRecord writes, returning everything after '~'. Any
        /// line starting with "TYPE~" matches, including a full type head, whose id then also holds
        /// the '=' and the type text.
        /// </summary>
        public static bool IsTypeReference(string line, out string id)
        {
            id = null;

            bool result = !string.IsNullOrEmpty(line);

            if (result)
            {
                result = line.StartsWith("TYPE" + '~');

                if (result)
                {
                    int kl = "TYPE".Length;
                    int n = line.Length;
                    id = line.Substring(kl + 1, n - kl - 1);
                }
            }

            return result;
        }

        public static bool IsValidTypeString(string type)
        {
            return true;
        }

        public static bool IsObjectBegin(string line)
        {
            // Object and member delimiters are lines of exactly one character, so surrounding
            // whitespace makes them fail to match.
            return !string.IsNullOrEmpty(line) && line.Length == 1 && line[0] == '{';
        }

        public static bool IsObjectEnd(string line)
        {
            return !string.IsNullOrEmpty(line) && line.Length == 1 && line[0] == '}';
        }

        public static bool IsMemberBegin(string line)
        {
            return !string.IsNullOrEmpty(line) && line.Length == 1 && line[0] == '/';
        }

        public static bool IsMemberEnd(string line)
        {
            return !string.IsNullOrEmpty(line) && line.Length == 1 && line[0] == '\\';
        }

        /// <summary>
        /// Anything other than "DATA" or "PROPERTY" returns false with Unknown.
        /// </summary>
        public static bool IsDataMemberType(string x, out MemberType mtype)
        {
            mtype = MemberType.Unknown;

            bool result = false;

            if (x == "DATA")
            {
                result = true;
                mtype = MemberType.Field;
            }
            else if (x == "PROPERTY")
            {
                result = true;
                mtype = MemberType.Property;
            }

            return result;
        }

        /// <summary>
        /// Parses "KIND name:type", e.g. "DATA count:Int32" gives Field, "count" and "Int32". The
        /// first space must precede the first colon, so the name cannot hold a colon while the type
        /// may.
        /// </summary>
        public static bool IsMemberString(string line, out MemberType mtype, out string name, out string type)
        {
            mtype = MemberType.Unknown;
            name = null;
            type = null;

            bool result = !string.IsNullOrEmpty(line);

            if (result)
            {
                int sp = line.IndexOf(' ');

                int ic = line.IndexOf(':');

                result = (sp >= 0) && (ic > sp);

                if (result)
                {
                    int n = line.Length;

                    var mts = line.Substring(0, sp);

                    result = Utilities.IsDataMemberType(mts, out mtype);

                    if (result)
                    {
                        name = line.Substring(sp + 1, ic - sp - 1);
                        type = line.Substring(ic + 1, n - ic - 1);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Any other keyword returns false and sets Unknown.
        /// </summary>
        public static bool StringToValueType(string x, out ValueType vt)
        {
            bool result = true;

            switch (x)
            {
                case "VALUE":
                    vt = ValueType.Value;
                    break;
                case "REF":
                    vt = ValueType.Reference;
                    break;
                case "LIST":
                    vt = ValueType.List;
                    break;
                case "REFLIST":
                    vt = ValueType.ReferenceList;
                    break;
                case "BINARY":
                    vt = ValueType.Binary;
                    break;
                case "EXTERNAL":
                    vt = ValueType.External;
                    break;
                default:
                    result = false;
                    vt = ValueType.Unknown;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Parses "KIND&lt;params&gt;=value" or "KIND=value", split at the first '='. A parameter
        /// list must start after the kind name and end right before the '='. Example:
        /// "BINARY&lt;128:0&gt;=" gives Binary, parameters "128:0" for ParseStreamParameters and an
        /// empty value, while "VALUE=42" gives Value, null parameters and "42".
        /// </summary>
        public static bool IsMemberValueLine(string line, out ValueType vtype, out string parameters, out string value)
        {
            vtype = ValueType.Unknown;
            parameters = null;
            value = null;

            bool result = !string.IsNullOrEmpty(line);

            if (result)
            {
                int sp = line.IndexOf('=');

                result = sp > 0;

                if (result)
                {
                    int n = line.Length;

                    var l = line.Substring(0, sp);

                    var r = line.Substring(sp + 1, n - sp - 1);

                    var pleft = l.IndexOf('<');
                    var pright = l.LastIndexOf('>');

                    var m = l.Length;

                    result = (pleft < 0 && pright < 0) || (pleft > 0 && pright > pleft && pright == m - 1);

                    if (result)
                    {
                        string tname;
                        string paramset = null;

                        if (pleft > 0)
                        {
                            tname = l.Substring(0, pleft);
                            paramset = l.Substring(pleft + 1, m - pleft - 2);
                        }
                        else
                            tname = l;

                        result = Utilities.StringToValueType(tname, out vtype);

                        if (result)
                        {
                            parameters = paramset;
                            value = r;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parses TypeDataRecord's output: "Dictionary&lt;String:List&lt;Int32&gt;&gt;" gives
        /// "Dictionary" with "String" and "List&lt;Int32&gt;", because SplitMultilevel splits only
        /// at depth 0. The first '&lt;' opens the list and the last '&gt;' must be the final
        /// character.
        /// </summary>
        public static bool IsGenericType(string type, out string generic, out string[] parameters)
        {
            generic = null;
            parameters = null;

            bool result = !string.IsNullOrEmpty(type);

            if (result)
            {
                int l = type.IndexOf('<');
                int r = type.LastIndexOf('>');

                int n = type.Length;

                result = l > 0 && r > l && r == n - 1;

                if (result)
                {
                    generic = type.Substring(0, l);

                    string pset = type.Substring(l + 1, n - l - 2);

                    parameters = Utilities.SplitMultilevel(pset, ':', '<', '>');

                    result = parameters != null && parameters.Length > 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Consumes blank lines and then one more line; true only if it is "[BLOCK:name]" for the
        /// given name. It never searches past a non-matching line, and the reader stays after
        /// whatever was consumed.
        /// </summary>
        public static bool FindBlock(StreamReader reader, string name)
        {
            bool result = false;

            string line;

            while ((line = reader.ReadLine()) != null)
            {
                if (Utilities.IsEmptyLine(line))
                    continue;

                string constraint;
                string dataname;

                bool b = Utilities.IsBlockConstraint(line, out constraint, out dataname);

                if (!b)
                    break;

                result = Utilities.IsBlockBegin(constraint) && name == dataname;
                break;
            }

            return result;
        }

        /// <summary>
        /// Expects "length:pos" as two unsigned decimal numbers, e.g. "128:0"; any other shape
        /// returns false, and length may already be set when only pos fails to parse.
        /// </summary>
        public static bool ParseStreamParameters(string parameters, out UInt64 length, out UInt64 pos)
        {
            length = 0;
            pos = 0;

            var mas = parameters.Split(':');

            bool result = mas != null && mas.Length == 2;

            if (result)
                result = UInt64.TryParse(mas[0], out length) && UInt64.TryParse(mas[1], out pos);

            return result;
        }

        private static int GetStreamReaderCharLen(StreamReader reader)
        {
            return (int)StreamReaderCharLenField.GetValue(reader);
        }

        private static int GetStreamReaderCharPos(StreamReader reader)
        {
            return (int)StreamReaderCharPosField.GetValue(reader);
        }

        private static int GetStreamReaderByteLen(StreamReader reader)
        {
            return (int)StreamReaderByteLenField.GetValue(reader);
        }

        private static int GetStreamReaderBytePos(StreamReader reader)
        {
            return (int)StreamReaderBytePosField.GetValue(reader);
        }

        /// <summary>
        /// StreamReader reads ahead, so BaseStream.Position lies past the text already returned.
        /// The unread chars, charLen minus charPos, are turned back into bytes at two per char:
        /// with Position 4096, charLen 100 and charPos 40 the estimate is 4096 - 120 = 3976. This
        /// assumes two bytes per buffered char.
        /// </summary>
        private static long GetBaseStreamActualPosition(StreamReader reader)
        {
            var cl = GetStreamReaderCharLen(reader);
            var cp = GetStreamReaderCharPos(reader);

            return reader.BaseStream.Position + (cp - cl) * 2; // pessimistic alignment
        }

        /// <summary>
        /// Keeps the reader's buffer; callers read raw bytes from BaseStream next and then call
        /// SetBasePos, which discards that stale buffer.
        /// </summary>
        private static void SetBaseActualPos(ref StreamReader reader)
        {
            var fp = GetBaseStreamActualPosition(reader);

            if (fp >= 0)
                reader.BaseStream.Seek(fp, SeekOrigin.Begin);
        }

        private static void SetBasePos(ref StreamReader reader, long pos)
        {
            // Discarding first makes the next ReadLine decode from pos rather than from text
            // buffered before the jump.
            reader.DiscardBufferedData();

            reader.BaseStream.Position = pos;
        }


        /// <summary>
        /// Copies length raw bytes that follow the current text position into dest, starting at
        /// dest position 0, in chunks of up to 1024 bytes: 3000 bytes go as 1024, 1024 and 952.
        /// Whatever happens, the reader is moved just past the payload so line parsing resumes
        /// after it, and dest is left at pos.
        /// </summary>
        public static void CopyValueToStream(StreamReader source, UInt64 length, ulong pos, Stream dest)
        {
            var buffer = new byte[1024];

            var l = length;

            dest.Position = 0;

            Utilities.SetBaseActualPos(ref source);

            var oldpos = source.BaseStream.Position;

            try
            {
                while (l > 0)
                {
                    int r;

                    if (l < 1024)
                        r = (int)l;
                    else
                        r = 1024;

                    source.BaseStream.Read(buffer, 0, r);

                    dest.Write(buffer, 0, r);

                    l -= (ulong)r;
                }
            }
            finally
            {
                Utilities.SetBasePos(ref source, oldpos + (long)length);

                dest.Position = (long)pos;
            }
        }

        /// <summary>
        /// Flushing first puts pending text into the file ahead of the raw bytes; the whole source
        /// is copied from position 0 and its position is restored even if the copy throws.
        /// </summary>
        public static void CopyStreamValue(Stream source, StreamWriter dest)
        {
            var oldpos = source.Position;

            try
            {
                source.Position = 0;

                dest.Flush();

                source.CopyTo(dest.BaseStream);
            }
            finally
            {
                source.Position = oldpos;
            }
        }

        /// <summary>
        /// Writes raw UTF-16 little-endian bytes with no byte order mark after flushing pending
        /// text, so "Hi" writes 4 bytes; null or empty writes nothing.
        /// </summary>
        public static void WriteStringValue(string data, StreamWriter dest)
        {
            if (!string.IsNullOrEmpty(data))
            {
                dest.Flush();

                var buffer = System.Text.Encoding.Unicode.GetBytes(data);

                dest.BaseStream.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// length counts UTF-16 code units read as length * 2 bytes, so 5 reads 10; a non-positive
        /// length returns an empty string without touching the reader. Afterwards the reader
        /// resumes just past those bytes.
        /// </summary>
        public static void ReadStringValue(StreamReader source, int length, out string value)
        {
            value = string.Empty;

            if (length <= 0)
                return;

            var l = length * 2;

            var buffer = new byte[l];

            Utilities.SetBaseActualPos(ref source);

            var oldpos = source.BaseStream.Position;

            try
            {
                source.BaseStream.Read(buffer, 0, l);

                value = System.Text.Encoding.Unicode.GetString(buffer);
            }
            finally
            {
                Utilities.SetBasePos(ref source, oldpos + l);
            }
        }
    }
}
