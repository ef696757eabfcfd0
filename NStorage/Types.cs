/*
 * Shared enums and delegate shapes. TypeGetter and StorerGetter match the lookups TypeProvider
 * carries, and Create is the parameterless factory a Creator holds.
 */
namespace NStorage
{
	using System;
	using System.Collections.Generic;

    public static class Types
    {
        public static readonly List<Type> Primitives = new List<Type>();
    }

    public enum Stored { Primitive, String, Structured, Array, Stream, Unknown }

    public enum ArrayType { Regular, Irregular, Unknown }

    public enum ElementType { Value, Reference, Unknown }

    public enum MemberType { Field, Property, Unknown }

    public enum ValueType { Value, Reference, List, ReferenceList, Binary, External, Unknown }

    public enum ResultType { Success, Error }

    public delegate object Create();

    public delegate bool TypeGetter(string name, out Type type);

    public delegate bool StorerGetter(Type target, out Type storer);

    public delegate object StringToObjectConverter(string value, Type type);

    public delegate object ConvertData(object value);
}
