/*
 * Compiles small C# and VB sources with AssemblyGenerator in memory, as a batch, to a DLL and to
 * an executable, and checks what RunScript returns. An int method gives its value, a void method
 * gives 0, and a method that throws or does not exist gives -1.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ScriptEngine;
using Xunit;

namespace Tests.LibCommon
{
    public class ScriptEngineTests
    {
        // One source per language: S.Add returns an int, S.Log returns nothing, S.Fail throws,
        // and Main (in a second source) calls S.Add.
        static string[] Sources(string language)
        {
            // VB statements end at line breaks, so the VB sources use newlines where the C# ones
            // fit on one line.
            if (language == "VB")
                return new[] {
                    "Public Class S\nPublic Shared Function Add(a As Integer) As Integer\nReturn a + 1\nEnd Function\nPublic Shared Sub Log()\nEnd Sub\nPublic Shared Function Fail() As Integer\nThrow New System.Exception(\"x\")\nEnd Function\nEnd Class\n",
                    "Public Class P\nPublic Shared Function Main() As Integer\nReturn S.Add(2)\nEnd Function\nEnd Class\n" };
            return new[] {
                "public class S { public static int Add(int a) { return a + 1; } public static void Log() { } public static int Fail() { throw new System.Exception(\"x\"); } }",
                "public class P { public static int Main() { return S.Add(2); } }" };
        }

        [Theory]
        [InlineData("C#")]
        [InlineData("VB")]
        public void CompilesInMemoryInBatchAndToFilesAndRunsEntryPoints(string language)
        {
            string[] sources = Sources(language);
            CompilerResults results = null;
            Assembly memory = new AssemblyGenerator(sources[0]).CreateMemoryDLLFromSource(language, ref results);
            Assert.Equal(42, AssemblyGenerator.RunScript(memory, "Add", new object[] { 41 }, "S"));
            Assert.Equal(0, AssemblyGenerator.RunScript(memory, "Log", null, "S"));
            Assert.Equal(-1, AssemblyGenerator.RunScript(memory, "Fail", null, "S"));
            Assert.Equal(-1, AssemblyGenerator.RunScript(memory, "Missing", null, "S"));
            // Source that does not compile gives a null assembly and leaves its errors in results.
            Assert.Null(new AssemblyGenerator("not code").CreateMemoryDLLFromSource(language, ref results));
            Assert.NotEmpty(results.Errors);

            // Both sources are compiled into one assembly, so P.Main can call S.Add: 2 + 1 = 3.
            Assembly batch = AssemblyGenerator.CreateMemoryDLLFromSourceBatch(language, ref results, sources, null);
            Assert.Equal(3, AssemblyGenerator.RunScript(batch, "Main", null, "P"));

            // A random name under the temp folder gives each run its own directory.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string[] files = { Path.Combine(dir, "s.src"), Path.Combine(dir, "p.src") };
            File.WriteAllText(files[0], sources[0]);
            File.WriteAllText(files[1], sources[1]);
            // Each file compile gets a fresh CompilerResults whose temporary files go into the
            // test directory.
            results = new CompilerResults(new TempFileCollection(dir));
            // The library is written to s.dll and also loaded, so Add(4) gives 5.
            Assembly library = AssemblyGenerator.CreateOutputDLLFromFile(language, Path.Combine(dir, "s.dll"), ref results, files[0], null);
            Assert.Equal(5, AssemblyGenerator.RunScript(library, "Add", new object[] { 4 }, "S"));
            Assert.True(File.Exists(Path.Combine(dir, "s.dll")));

            results = new CompilerResults(new TempFileCollection(dir));
            string exe = Path.Combine(dir, "p.exe");
            // P.Main becomes the entry point of p.exe, so its return value 3 becomes the process
            // exit code.
            Assert.True(AssemblyGenerator.CreateOutputDLLFromFileBatch(language, exe, ref results, files, null));
            // UseShellExecute false starts the executable directly, as a child process of the
            // test.
            Process process = Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false });
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(3, process.ExitCode);
            // Deletes the directory and everything in it, including both built files.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WarningAloneDoesNotFailACompile()
        {
            CompilerResults results = null;
            // The unused local only raises a warning, so an assembly is still produced.
            Assembly assembly = new AssemblyGenerator("public class W { public static int M() { int unused = 1; return 2; } }").CreateMemoryDLLFromSource("C#", ref results);
            Assert.Equal(2, AssemblyGenerator.RunScript(assembly, "M", null, "W"));
            // The warning is recorded in Errors but marked IsWarning.
            Assert.True(results.Errors[0].IsWarning);
        }
    }
}
