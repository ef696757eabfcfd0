/*
 * Supplies factories that pair a stream type with a function creating an instance backed by a new
 * temporary file: a plain FileStream, or a MemoryMappedFile. GetCreators builds a fresh list on
 * every call, so callers can change their copy freely.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using NStorage.Storers;
using NStorage;

namespace NStorage
{
    public static class StreamCreators
    {
        private static object CreateFileStream()
        {
            // GetTempFileName has already created the empty file, so OpenOrCreate opens that file
            // rather than making a new one.
            string name = Path.GetTempFileName();
            FileMode mode = FileMode.OpenOrCreate;
            return new FileStream(name, mode);
        }

        private static object CreateMemoryMappedFile()
        {
            string name = Path.GetTempFileName();
            // The temporary file's name without its extension becomes the map name.
            string shortname = Path.GetFileNameWithoutExtension(name);
            FileMode mode = FileMode.OpenOrCreate;
            long capacity = 1024*1024; // Large capacity: because memory mapped files are not stretched automatically...

            // When the capacity is larger than the empty file, CreateFromFile grows the file to
            // that size, here 1024*1024 = 1,048,576 bytes.
            return MemoryMappedFile.CreateFromFile(name, mode, shortname, capacity);
        }

        public static List<Creator> GetCreators()
        {
            return new List<Creator>() 
            {
                new Creator(typeof(FileStream), CreateFileStream),
                new Creator(typeof(MemoryMappedFile), CreateMemoryMappedFile)
            };
        }
    }
}
