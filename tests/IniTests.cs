/*
 * Checks GlobalClass's INI access: a bare name is read and written as NAME.ini in the current
 * folder, a path is used as given, and sections and keys match without regard to case. Each test
 * deletes its file first, and the expected text shows the layout written, with a replaced value
 * keeping its key's first spelling.
 */
using System.IO;
using dormetro.tds.Common;
using Xunit;

namespace dormetro.tds.Tests
{
    public class IniTests
    {
        [Fact]
        public void SetStringThenGetStringInTheCurrentFolder()
        {
            File.Delete("ini_current.ini");
            Assert.Equal("null", GlobalClass.GetString("ini_current", "main", "name"));
            GlobalClass.SetString("ini_current", "main", "name", "值 1");
            Assert.Equal("值 1", GlobalClass.GetString("ini_current", "MAIN", "Name"));
            Assert.Equal("null", GlobalClass.GetString("ini_current", "main", "other"));
            Assert.Equal("[main]\nname=值 1\n", File.ReadAllText("ini_current.ini"));
        }

        [Fact]
        public void SetStringToiniAddsKeysAndSectionsAndReplacesValues()
        {
            string path = Path.Combine(Path.GetTempPath(), "ini_path_test.ini");
            File.Delete(path);
            // Unlike GetString above, GetStringFromini on a missing file gives an empty string,
            // while a missing key or section in an existing file gives the text "null".
            Assert.Equal("", GlobalClass.GetStringFromini(path, "db", "uid"));
            GlobalClass.SetStringToini(path, "db", "uid", "sa");
            GlobalClass.SetStringToini(path, "other", "x", "1");
            GlobalClass.SetStringToini(path, "db", "pwd", "secret");
            GlobalClass.SetStringToini(path, "DB", "UID", "tds");
            Assert.Equal("[db]\nuid=tds\npwd=secret\n[other]\nx=1\n", File.ReadAllText(path));
            Assert.Equal("tds", GlobalClass.GetStringFromini(path, "db", "uid"));
            Assert.Equal("secret", GlobalClass.GetStringFromini(path.Replace('/', '\\'), "db", "pwd"));
            Assert.Equal("null", GlobalClass.GetStringFromini(path, "db", "missing"));
            Assert.Equal("null", GlobalClass.GetStringFromini(path, "missing", "uid"));
        }
    }
}
