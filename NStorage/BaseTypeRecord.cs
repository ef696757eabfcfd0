/*
 * Writes a type record as its GetFullString text, adding no line break.
 */
using System.IO;

namespace NStorage
{
    public abstract class BaseTypeRecord : DataRecord
    {
        public override void Write(StreamWriter target)
        {
            target.Write(GetFullString());
        }

        public abstract string GetFullString();
    }
}
