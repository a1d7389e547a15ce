/*
 * Checks the XmlComm message classes. The static ToXml output of each, parsed by the matching
 * FromXml, should return 0 and raise the class's static delegate fields with the original values.
 * Every handler appends tagged text to one list, so a single expected array checks both the values
 * and the order of raising across all commands. The handlers are removed in finally because the
 * delegate fields are static and would outlive the test. The second test feeds one result message
 * holding one element of each kind, in both self-closing and end-tag form, and expects one event
 * per element each time.
 */
using System;
using System.Collections;
using System.Linq;
using XmlComm;
using Xunit;

namespace Tests.XmlComm
{
    public class XmlMessageTests
    {
        [Fact]
        public void EachCommandIsReadBackWithTheSameValues()
        {
            ArrayList seen = new ArrayList();
            // Each handler tags its text with the delegate's role, so the final list shows which
            // delegate fired and with what.
            XmlInit.SendIdDelegate id = x => seen.Add("id " + x);
            XmlInit.SendPortDelegate ctrlPort = x => seen.Add("ctrlport " + x), collPort = x => seen.Add("collport " + x);
            XmlInit.SendHostDelegate ctrlHost = x => seen.Add("ctrlhost " + x), collHost = x => seen.Add("collhost " + x);
            XmlTest.TestNameDelegate name = x => seen.Add("name " + x), language = x => seen.Add("language " + x);
            XmlTest.ScriptDelegate testScript = (s, f) => seen.Add("test " + s + "|" + f), script = (s, f) => seen.Add("script " + s + "|" + f);
            XmlTest.LaunchTestDelegate launch = () => seen.Add("launch");
            XmlSynchro.SendSynchroDelegate synchro = (t, p, h) => seen.Add("synchro " + t + " " + p + " " + h);
            XmlEnd.SendIdDelegate end = x => seen.Add("end " + x);
            XmlExit.SendIdDelegate exit = x => seen.Add("exit " + x);
            XmlTime.TimeDelegate time = () => seen.Add("time");
            XmlCommandStop.StopDelegate stop = () => seen.Add("stop");
            // These are static fields shared with any other code in the process, hence the
            // matching -= in finally.
            XmlInit.m_sendId += id; XmlInit.m_sendControllerPort += ctrlPort; XmlInit.m_sendCollectorPort += collPort;
            XmlInit.m_sendControllerHost += ctrlHost; XmlInit.m_sendCollectorHost += collHost;
            XmlTest.m_sendTestName += name; XmlTest.m_sendTestLanguage += language; XmlTest.m_sendTestScript += testScript;
            XmlTest.m_sendScript += script; XmlTest.m_launchTest += launch;
            XmlSynchro.m_sendSynchro += synchro; XmlEnd.m_sendId += end; XmlExit.m_sendId += exit;
            XmlTime.m_time += time; XmlCommandStop.m_stop += stop;
            try
            {
                // Whatever the order of the initializer, the expected list has collector port and
                // host before controller port and host, right after the id.
                Assert.Equal(0, XmlInit.FromXml(XmlInit.ToXml(new XmlInitStruct { id = 3, ctrlhost = "c", ctrlport = 5, collhost = "k", collport = 6 })));
                // The test call arrives with an empty second argument, and language comes after
                // it. Each script line pairs with the file name at the same index. "a < b" checks
                // that < survives escaping.
                Assert.Equal(0, XmlTest.FromXml(XmlTest.ToXml(new XmlTestStruct { name = "n", test = "main()", language = "VB",
                    script = new[] { "a < b", "c" }, filename = new[] { "f1", "f2" }, launch = true })));
                // The synchro delegate receives type, port, host, in that order, so the values
                // come out as "synchro 2 9 h". The message is parsed in its end-tag form.
                Assert.Equal(0, XmlSynchro.FromXml(XmlDataTests.Closed(XmlSynchro.ToXml(new XmlSynchroStruct { type = 2, host = "h", port = 9 }))));
                Assert.Equal(0, XmlEnd.FromXml(XmlEnd.ToXml(new XmlEndStruct { id = 7 })));
                Assert.Equal(0, XmlExit.FromXml(XmlExit.ToXml(new XmlExitStruct { id = 8 })));
                // Time and stop carry no data. Empty input still returns 0 and raises their
                // handler once.
                Assert.Equal(0, XmlTime.FromXml(""));
                Assert.Equal(0, XmlCommandStop.FromXml(""));
                // A non-numeric id returns 1 and raises nothing, since "exit 8" follows the only
                // end entry.
                Assert.Equal(1, XmlEnd.FromXml("<end><id>x</id></end>"));
            }
            finally
            {
                XmlInit.m_sendId -= id; XmlInit.m_sendControllerPort -= ctrlPort; XmlInit.m_sendCollectorPort -= collPort;
                XmlInit.m_sendControllerHost -= ctrlHost; XmlInit.m_sendCollectorHost -= collHost;
                XmlTest.m_sendTestName -= name; XmlTest.m_sendTestLanguage -= language; XmlTest.m_sendTestScript -= testScript;
                XmlTest.m_sendScript -= script; XmlTest.m_launchTest -= launch;
                XmlSynchro.m_sendSynchro -= synchro; XmlEnd.m_sendId -= end; XmlExit.m_sendId -= exit;
                XmlTime.m_time -= time; XmlCommandStop.m_stop -= stop;
            }
            Assert.Equal(new object[] { "id 3", "collport 6", "collhost k", "ctrlport 5", "ctrlhost c",
                "name n", "test main()|", "language VB", "script a < b|f1", "script c|f2", "launch",
                "synchro 2 9 h", "end 7", "exit 8", "time", "stop" }, seen.ToArray());
        }

        [Fact]
        public void ResultRaisesOneEventPerElement()
        {
            ArrayList seen = new ArrayList();
            // Each handler joins its values without separators and keeps only the Second of the
            // time.
            XmlResult.SendErrorResultDelegate error = (n, num, u, t, id) => seen.Add("error " + n + num + u + t.Second + id);
            XmlResult.SendErrorNewUserResultDelegate newUser = (u, t, s, id) => seen.Add("new " + u + t.Second + s + id);
            XmlResult.SendErrorDeleteUserResultDelegate deleteUser = (u, t, s, id) => seen.Add("delete " + u + t.Second + s + id);
            XmlResult.SendErrorTimerResultDelegate timer = (n, d, u, t, id) => seen.Add("timer " + n + d.TotalSeconds + u + t.Second + id);
            XmlResult.SendErrorPerfResultDelegate perf = (n, v1, v2, v3, v4, v5, v6, v7, t, id) => seen.Add("perf " + n + v1 + v2 + v3 + v4 + v5 + v6 + v7 + t.Second + id);
            XmlResult.SendErrorAlarmResultDelegate alarm = (n, a, ty, op, th, v, t, id) => seen.Add("alarm " + n + a + ty + op + th + v + t.Second + id);
            XmlResult.m_sendErrorResult += error; XmlResult.m_sendNewUserResult += newUser; XmlResult.m_sendDeleteUserResult += deleteUser;
            XmlResult.m_sendTimerResult += timer; XmlResult.m_sendPerfResult += perf; XmlResult.m_sendAlarmResult += alarm;
            // Every timestamp has second 9, the only part of Time the handlers record.
            const string t9 = "Time=\"2024-01-02T03:04:09\"";
            string message = "<result>"
                    + "<Error Name=\"e\" Number=\"1\" User=\"2\" " + t9 + " Id=\"3\"/>"
                    + "<NewUser User=\"4\" " + t9 + " Status=\"5\" Id=\"6\"/>"
                    + "<DeleteUser User=\"7\" " + t9 + " Status=\"8\" Id=\"9\"/>"
                    + "<Timer Name=\"t\" Delay=\"00:00:02\" User=\"1\" " + t9 + " Id=\"2\"/>"
                    + "<Perf Name=\"p\" MinRef=\"1\" MoyRef=\"2\" MaxRef=\"3\" MinRoll=\"4\" MoyRoll=\"5\" MaxRoll=\"6\" Current=\"7\" " + t9 + " Id=\"8\"/>"
                    + "<Alarm Name=\"a\" id=\"1\" Type=\"2\" Op=\"3\" Threshold=\"4\" Val=\"5\" " + t9 + " Id=\"6\"/>"
                    + "</result>";
            try
            {
                Assert.Equal(0, XmlResult.FromXml(message));
                Assert.Equal(0, XmlResult.FromXml(XmlDataTests.Closed(message)));
            }
            finally
            {
                XmlResult.m_sendErrorResult -= error; XmlResult.m_sendNewUserResult -= newUser; XmlResult.m_sendDeleteUserResult -= deleteUser;
                XmlResult.m_sendTimerResult -= timer; XmlResult.m_sendPerfResult -= perf; XmlResult.m_sendAlarmResult -= alarm;
            }
            // Traced from the message: Timer gives t, Delay 00:00:02 read as 2 seconds, user 1,
            // second 9, id 2, which makes "t2192". Alarm's second argument comes from the
            // lower-case id="1" and its last from Id="6", which makes "a1234596".
            object[] each = { "error e1293", "new 4956", "delete 7989", "timer t2192", "perf p123456798", "alarm a1234596" };
            // The list repeats once for the self-closing message and once for its end-tag form.
            Assert.Equal(each.Concat(each), seen.ToArray());
        }
    }
}
