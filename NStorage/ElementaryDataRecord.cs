/*
 * Defines how value records inside an object block are laid out. Write prints a format id, an
 * optional parameter in angle brackets and an equals sign, and then lets the subclass write the
 * value itself. StringValueDataRecord puts the string's length in the parameter slot and writes
 * the text on the following line.
 */
using System.IO;
using System.Globalization;

namespace NStorage
{
    /// <summary>
    /// Абстрактное значение
    /// </summary>
    public abstract class MemberValueDataRecord : DataRecord
    {
        protected abstract string GetFormatID();
        public override void Write(StreamWriter target)
        {
            // Worked example for the string "abc": this writes VALUE<3>=, then WriteValue adds a
            // line break, the string, and a closing line break.
            target.Write(GetFormatID() + Parameters + '=');
            WriteValue(target);
        }

        protected virtual string GetParameters()
        {
            return string.Empty;
        }
        public string Parameters
        {
            get
            {
                string p = GetParameters();
                // An empty parameter adds nothing, so records without parameters print just
                // VALUE=.
                if (!string.IsNullOrEmpty(p))
                {
                    p = '<' + p + '>';
                }

                return p;
            }
        }

        protected abstract void WriteValue(StreamWriter target);
    }

    public abstract class ObjectValueDataRecord : MemberValueDataRecord
    {
        protected override string GetFormatID()
        {
            return "VALUE";
        }
    }

    public class StringValueDataRecord : ObjectValueDataRecord
    {
        protected string value;

        public StringValueDataRecord(string x)
        {
            value = x;
        }

        protected override string GetParameters()
        {
            // Null and empty strings both report length 0, written as invariant-culture digits.
            // Length counts UTF-16 code units.
            int contentLength = string.IsNullOrEmpty(value)?0: value.Length;
            return contentLength.ToString(CultureInfo.InvariantCulture);
        }

        protected override void WriteValue(StreamWriter target)
        {
            // A null or empty string writes no text line. The record is then VALUE<0>= followed by
            // a single line break.
            if (!string.IsNullOrEmpty(value))
            {
                target.WriteLine();
                Utilities.WriteStringValue(value, target);
            }
            
            // Every string record ends with a line break, whether or not any text was written.
            target.WriteLine();
        }
    }
}
