/*
 * Tests LibCommon's static result reporting. Results.Send raises the error and timer events,
 * SendResultOutput raises its XML event, FileResultOutput appends to a dated file, and
 * HTTPClientSynchronizer counts outstanding references. The last test builds code with
 * CodeGeneratorBase, compiles it with AssemblyGenerator and checks that it reports through the
 * same events. Handlers are attached in try and removed in finally, because the events are static
 * and would otherwise keep firing in later tests.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Threading;
using LibCommon;
using Microsoft.CSharp;
using ScriptEngine;
using Xunit;

namespace Tests.LibCommon
{
    // Results, SendResultOutput and HTTPClientSynchronizer are static: their tests share one class.
    public class ResultsTests
    {
        [Fact]
        public void ErrorAndTimerSendsAndSendResultOutputRaiseTheirEvents()
        {
            ArrayList seen = new ArrayList();
            // Records name, id and error code; "e" with id 3 gives the expected "e32", so the
            // error code read back is 2.
            Results.SendError onError = (n, e, i, t) => seen.Add(n + i + e.Error);
            // Duration is recorded in seconds: a 2 s timer for id 4 gives "t42".
            Results.SendTimer onTimer = (n, d, i, t) => seen.Add(n + i + d.TotalSeconds);
            SendResultOutput.SendXmlDelegate onXml = x => seen.Add(x);
            Results.m_sendError += onError; Results.m_sendTimer += onTimer;
            SendResultOutput.m_sendXml += onXml;
            try
            {
                Results.Send("e", 3, new ErrorResult { Error = ErrorResult.ERR_TIMEOUT });
                Results.Send("t", 4, TimeSpan.FromSeconds(2));
                SendResultOutput.Send("<x/>");
            }
            finally
            {
                Results.m_sendError -= onError; Results.m_sendTimer -= onTimer;
                SendResultOutput.m_sendXml -= onXml;
            }
            // Events are expected in the same order as the three calls.
            Assert.Equal(new object[] { "e32", "t42", "<x/>" }, seen.ToArray());
        }

        [Fact]
        public void FileOutputAppendsToTodaysFile()
        {
            // The file name uses the local date and is resolved against the working directory.
            string file = "output" + DateTime.Now.ToString("yyyyMMdd") + ".xml";
            // Remembers whether the file already existed, so only a file created by this test is
            // deleted.
            bool existed = File.Exists(file);
            FileResultOutput.WriteResult("<a/>");
            FileResultOutput.WriteResult("<b/>");
            string text = File.ReadAllText(file);
            if (!existed) File.Delete(file);
            // EndsWith allows for earlier writes of the day; the two writes are appended with no
            // separator.
            Assert.EndsWith("<a/><b/>", text);
        }

        [Fact]
        public void SynchronizerWaitsForEveryReleaseOrTimesOut()
        {
            // The counter is static, so it is reset before adding two references.
            HTTPClientSynchronizer.Reset();
            HTTPClientSynchronizer.AddRef(2);
            // With two references added and none released, Wait gives up after 100 ms and returns
            // false; one release is still not enough.
            Assert.False(HTTPClientSynchronizer.Wait(100));
            HTTPClientSynchronizer.Release();
            Assert.False(HTTPClientSynchronizer.Wait(100));
            // The second release comes from another thread after 100 ms, so Wait must block until
            // it happens and then return true.
            new Thread(() => { Thread.Sleep(100); HTTPClientSynchronizer.Release(); }).Start();
            Assert.True(HTTPClientSynchronizer.Wait(10000));
        }

        [Fact]
        public void GeneratedTimerAndErrorStatementsReportThroughResults()
        {
            // Builds a static int Run(int user) method as a CodeDOM tree.
            CodeMemberMethod run = new CodeMemberMethod { Name = "Run", ReturnType = new CodeTypeReference(typeof(int)), Attributes = MemberAttributes.Public | MemberAttributes.Static };
            run.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "user"));
            CodeVariableReferenceExpression r = new CodeVariableReferenceExpression("r");
            // Timer T is started and stopped, then sent under the name "timer".
            run.Statements.Add((CodeStatement)CodeGeneratorBase.GenerateTimerBegin("T"));
            run.Statements.Add((CodeStatement)CodeGeneratorBase.GenerateTimerEnd("T"));
            run.Statements.Add(CodeGeneratorBase.GenerateSendTimer("timer", "T"));
            // Declares ErrorResult r, sets its Error property to 1, then reports it as an error
            // named "failed".
            run.Statements.Add(new CodeVariableDeclarationStatement("ErrorResult", "r", new CodeObjectCreateExpression("ErrorResult")));
            run.Statements.Add((CodeStatement)CodeGeneratorBase.GenerateProperty(r, 1, "Error", null));
            run.Statements.Add((CodeStatement)CodeGeneratorBase.GenerateError(r, "failed"));
            run.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(5)));
            CodeTypeDeclaration type = new CodeTypeDeclaration("Script");
            type.Members.Add(run);
            CodeNamespace ns = new CodeNamespace("Generated");
            ns.Imports.Add(new CodeNamespaceImport("System"));
            ns.Imports.Add(new CodeNamespaceImport("LibCommon"));
            ns.Types.Add(type);
            StringWriter source = new StringWriter();
            // Turns the CodeDOM tree into C# source text for AssemblyGenerator.
            new CSharpCodeProvider().GenerateCodeFromNamespace(ns, source, new CodeGeneratorOptions());

            AssemblyGenerator generator = new AssemblyGenerator(source.ToString());
            // References the LibCommon assembly so Results and ErrorResult resolve in the
            // generated code.
            generator.AddReference(typeof(Results).Assembly.Location);
            CompilerResults results = null;
            System.Reflection.Assembly assembly = generator.CreateMemoryDLLFromSource("C#", ref results);
            Assert.NotNull(assembly);

            ArrayList seen = new ArrayList();
            Results.SendError onError = (n, e, i, t) => seen.Add(n + i + e.Error);
            // Only the sign of the duration is checked, since the real elapsed time varies.
            Results.SendTimer onTimer = (n, d, i, t) => seen.Add(n + i + (d >= TimeSpan.Zero));
            Results.m_sendError += onError; Results.m_sendTimer += onTimer;
            // The user argument 7 becomes the id in both events.
            try { Assert.Equal(0, AssemblyGenerator.RunScript(assembly, "Run", new object[] { 7 }, "Script")); }
            finally { Results.m_sendError -= onError; Results.m_sendTimer -= onTimer; }
            // "timer7True" is name, user and a non-negative duration; "failed71" is name, user and
            // error code 1.
            Assert.Equal(new object[] { "timer7True", "failed71" }, seen.ToArray());
        }
    }
}
