/*
 * Holds one type entry, an id paired with a name, and renders it as text such as TYPE~id=name for
 * writing to a stream.
 */
using System.IO;

namespace NStorage
{
    public class TypeItemRecord: BaseTypeRecord
    {

        protected ID64 typeid;
        protected string typename;

        public TypeItemRecord(ID64 tid, string tname) 
        {
            typeid = tid; typename = tname;
        }
        public override string GetFullString()
        {
            // A null id writes "NULL" instead of the TYPE~id=name form.
            if (typeid != null)
                return "TYPE" + '~' + Utilities.PrimitiveToString(typeid.ID) + '=' + typename;
            else
                return "NULL";
        }

        public override void Write(StreamWriter target)
        {
            base.Write(target);
            // Ends the line after the base class's output.
            target.WriteLine();

        }

        public override string ToString()
        {
            return GetFullString();
        }

    }

}
