/*
 * Holds a type name and optional parameters and renders them as Name<p1:p2>, the colon-separated
 * form that Utilities.IsGenericType splits back apart.
 */
using System.Collections.Generic;

namespace NStorage
{
    public class TypeDataRecord : BaseTypeRecord
    {
        protected string typeName;
        protected List<string> parameters;

        public TypeDataRecord(string type, List<string> prms)
        {
            typeName = type;
            parameters = prms;
        }

        /// <summary>
        /// Example: "Dictionary" with ["String", "Int32"] gives "Dictionary&lt;String:Int32&gt;";
        /// null or empty parameters give the bare name.
        /// </summary>
        public override string GetFullString()
        {
            var result = string.Empty;

            if (parameters != null && parameters.Count > 0)
            {
                result = parameters[0];

                for (int i = 1; i < parameters.Count; i++)
                    result += ':' + parameters[i];

                result = '<' + result + '>';
            }

            return typeName + result;
        }

        public override string ToString()
        {
            return GetFullString();
        }
    }
}
