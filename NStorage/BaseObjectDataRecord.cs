/*
 * Builds the text block for one serialized object. BeginWrite emits an OBJECT header that carries
 * the id and the type record, then a line holding an opening brace. EndWrite closes the block with
 * a line holding a closing brace. The subclasses differ only in what their constructors add to the
 * inherited Records list: nothing, a StringValueDataRecord, or a MemberValueDataValue wrapping a
 * primitive value.
 */
using System.IO;

namespace NStorage
{
    /// <summary>
    /// Блок данных об одном сериализованном объекте: сохранено как object. Записан единичный тип данных: структурированный
    /// </summary>
    public class BaseObjectDataRecord : ListDataRecord
    {
        /// <summary>
        /// Object id written into the header; id 0 also decides that no line break is written
        /// before the header.
        /// </summary>
        protected ulong id64;
        protected BaseTypeRecord typeData;

        public BaseObjectDataRecord(BaseTypeRecord t, ulong id)
        {
            typeData = t;
            id64 = id;
        }

        protected override void BeginWrite(StreamWriter target)
        {
            // Only id 0 skips the leading line break. Every later object, for example id 3, starts
            // with a line break so that its header begins on a new line.
            if (id64 > 0)
            {
                target.WriteLine();
            }
            // The header has the form OBJECT~<id>: followed directly by the type record's own
            // text, then a line break and a line holding only "{".
            target.Write("OBJECT" + '~' + Utilities.PrimitiveToString(id64) + ':');
            typeData.Write(target);
            target.WriteLine();
            target.WriteLine('{');
        }

        protected override void EndWrite(StreamWriter target)
        {
            target.WriteLine('}');
        }
    }

    // Классы-обёртки (лучше не трогать для лучшей читаемости)
    public class ObjectDataRecord : BaseObjectDataRecord
    {
        public ObjectDataRecord(BaseTypeRecord t, ulong id)
            : base(t, id)
        {
        }
    }

    public class StringDataRecord : BaseObjectDataRecord
    {
        public StringDataRecord(BaseTypeRecord t, ulong id, string x)
            : base(t, id)
        {
            // The string becomes the single value record of this object block.
            Records.Add(new StringValueDataRecord(x));
        }
    }

    public class PrimitiveObjectDataRecord : BaseObjectDataRecord
    {
        public PrimitiveObjectDataRecord(BaseTypeRecord t, ulong id, object x)
            : base(t, id)
        {
            // The boxed value becomes the single value record of this object block; it may be a
            // nullable or other value type.
            Records.Add(new MemberValueDataValue(x));
        }
    }

    /// <summary>
    /// Значение примитивного типа, обычного значимого или nullable
    /// </summary>
    public class MemberValueDataValue : MemberValueDataRecord
    {
        protected object value;

        protected override string GetFormatID()
        {
            return "VALUE";
        }

        protected override void WriteValue(StreamWriter target)
        {
            // Writes the value's text and ends the line. The "VALUE=" prefix comes from
            // MemberValueDataRecord.Write, so a full line reads VALUE=<text>.
            target.WriteLine(Utilities.PrimitiveToString(value));
        }

        public MemberValueDataValue(object v)
        {
            value = v;
        }
    }

}
