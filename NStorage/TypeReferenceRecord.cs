/*
 * Stands for a type by id: it writes only "TYPE~id", the form Utilities.IsTypeReference reads,
 * while ToString also appends the referenced record's text for display.
 */
namespace NStorage
{
    public class TypeReferenceRecord : BaseTypeRecord
    {
        protected ID64 typeid;
        protected BaseTypeRecord target;

        public TypeReferenceRecord(ID64 tid, BaseTypeRecord t)
        {
            typeid = tid;
            target = t;
        }

        public override string GetFullString()
        {
            // A null id writes "NULL"; the id goes through PrimitiveToString, so IConvertible ids
            // are formatted culture-independently.
            if (typeid != null)
                return "TYPE" + '~' + Utilities.PrimitiveToString(typeid.ID);

            return "NULL";
        }

        public override string ToString()
        {
            var result = this.GetFullString();
            var targstr = "NULL";
            if (target != null)
                targstr = target.ToString();

            result += " (" + targstr + ")";
            return result;
        }
    }
}
