/*
 * Value holders for name and type corrections. RenamedClass pairs an old and a new class name.
 * RenamedMember adds the member's type name to such a pair. MemberTypeChanged records that a named
 * member of a named type moved from one System.Type to another, together with a ConvertData value.
 * All values are set in constructors and only read afterwards.
 */
using System;

namespace NStorage
{
    // Исправленные: результат - новое имя для класса
    public class RenamedClass : Renamed
    {
        public RenamedClass(string primary, string renamed)
            : base(primary, renamed)
        {
        }
    }

    // Исправленные: результат - новое имя для члена класса и имя его типа
    public class RenamedMember : Renamed
    {
        protected string typename;
        public RenamedMember(string primary, string renamed, string typename)
            : base(primary, renamed)
        {
            // Type name of the renamed member, kept next to the inherited name pair.
            this.typename = typename;
        }

        public string TypeName
        {
            get { return typename; }
        }
    }

    #region SPECIAL_TYPES
    public abstract class TypeChanged
    {
        protected Type primarytype;
        protected Type newtype;
        /// <summary>
        /// The conversion is stored but has no public getter here, so only derived classes reach
        /// it.
        /// </summary>
        protected ConvertData convert;

        public TypeChanged(Type primarytype, Type newtype, ConvertData convert)
        {
            this.primarytype = primarytype;
            this.newtype = newtype;
            this.convert = convert;
        }

        public Type PrimaryType
        {
            get { return primarytype; }
        }

        public Type NewType
        {
            get { return newtype; }
        }
    }

    // Перегружаем параметр "TypeName" - тип данных всего класса, где будем делать перегрузку
    public class MemberTypeChanged : TypeChanged
    {
        /// <summary>
        /// Name of the type that declares the member, not the member's own type; the old and new
        /// member types are the inherited PrimaryType and NewType.
        /// </summary>
        protected string typename;
        protected string membername;
        public MemberTypeChanged(Type primarytype, Type newtype, ConvertData convert, string typename, string membername)
            : base(primarytype, newtype, convert)
        {
            this.typename = typename;
            this.membername = membername;
        }

        public string TypeName
        {
            get { return typename; }
        }

        public string MemberName
        {
            get { return membername; }
        }
    }
    #endregion
}
