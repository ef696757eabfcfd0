/*
 * Checks that FileSerializer's storing constructor throws ArgumentException with the demo message
 * and creates no file at the target path.
 */
using System;
using System.IO;
using NStorage;
using TestClasses;
using Xunit;

namespace Tests
{
    public class StoringTests
    {
        [Fact]
        public void StoringIsRefusedByTheDemoCheck()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");

            ArgumentException ex = Assert.Throws<ArgumentException>(() =>
                new FileSerializer(DataProvider.CreatePrimitive(), FormatAttributes.DefaultFormat, FileStoreOptions.DefaultFile(), path));

            Assert.Equal("DEMO version does NOT support data storing", ex.Message);
            // The target path is a new GUID name, so if a file exists there it was written by this
            // call.
            Assert.False(File.Exists(path));
        }
    }
}
