/*
 * Ties the serializer base class to one file path. Output opens a new StreamWriter that overwrites
 * the file and writes UTF-16 through Encoding.Unicode. Input reopens the same path with
 * File.OpenText. When no options were supplied, UpdateOptions falls back to
 * FileStoreOptions.DefaultFile().
 */
using System.Text;
using System.IO;

namespace NStorage
{
    public class FileSerializer : Serializer
    {
        protected string currentFileName;
        protected override void UpdateOptions()
        {
            if (options == null)
            {
                options = FileStoreOptions.DefaultFile();
            }
        }
        protected override StreamWriter GetOutStream()
        {
            // false means the file is overwritten, not appended to. Encoding.Unicode writes
            // little-endian UTF-16 with a byte-order mark.
            return new StreamWriter(currentFileName, false, System.Text.Encoding.Unicode);
        }

        protected override StreamReader GetInStream()
        {
            // File.OpenText detects the UTF-16 byte-order mark written by GetOutStream, so files
            // written here read back in the same encoding.
            return File.OpenText(currentFileName);
        }

        public FileSerializer(object data, FormatAttributes fa, FileStoreOptions opt, string fileName)
            :base(data, fa, opt)
        {
            currentFileName = fileName;
        }

        public FileSerializer(FormatAttributes v, string fileName)
            : base(v)
        {
            currentFileName = fileName;
        }
    }
}
