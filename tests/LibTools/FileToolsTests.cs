/*
 * Checks that FileTools.GetFileContent trims surrounding whitespace, gives an empty string for a
 * file holding only whitespace, and gives an empty string once the file is deleted.
 */
using System.IO;
using Tools;
using Xunit;

namespace Tests.LibTools
{
    public class FileToolsTests
    {
        [Fact]
        public void GetFileContentTrimsAndGivesEmptyForMissingFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "  body\n");
            Assert.Equal("body", FileTools.GetFileContent(path));
            File.WriteAllText(path, " \n");
            Assert.Equal(string.Empty, FileTools.GetFileContent(path));
            File.Delete(path);
            Assert.Equal(string.Empty, FileTools.GetFileContent(path));
        }
    }
}
