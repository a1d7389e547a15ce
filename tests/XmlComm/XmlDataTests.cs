/*
 * Round-trips each XmlData struct through its XML, both singly and as an array, and checks the
 * matching static SetXml dispatcher. Filled gives each public field a value from its position,
 * with XML-special characters in strings. The XML is written under de-DE and read back under the
 * test's culture, in both self-closing and end-tag forms. Handler compiles a delegate for any
 * event type that records its tag and arguments in the static calls list, so one theory body can
 * observe events with different signatures. SetXml is expected to raise the modify event for id 5
 * and the set event for id 0.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using XmlComm;
using Xunit;

namespace Tests.XmlComm
{
    public class XmlDataTests
    {
        /// <summary>
        /// Compiled handlers reach Record through reflection, so calls is static. Each raised event
        /// adds two entries: the tag, then the argument array.
        /// </summary>
        static ArrayList calls = new ArrayList();

        public static void Record(string tag, object[] args) { calls.Add(tag); calls.Add(args); }

        // A handler for an event whose delegate takes ref arguments; it records its tag and values.
        static Delegate Handler(Type delegateType, string tag)
        {
            // Each parameter copies the type and name of the delegate's Invoke parameter, by-ref
            // types included, so Expression.Lambda accepts the event's delegate type.
            ParameterExpression[] ps = delegateType.GetMethod("Invoke").GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            // Each parameter is converted to object in declaration order, so Record sees the
            // values in the order the event passes them.
            Expression args = Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object))));
            return Expression.Lambda(delegateType, Expression.Call(typeof(XmlDataTests).GetMethod("Record"), Expression.Constant(tag), args), ps).Compile();
        }

        /// <summary>
        /// The n-th field in GetFields order, counting from 1, gets n*11 if int, n+0.5 if float, a
        /// date with second n and 678 ms if DateTime, and otherwise a string "v" + n plus
        /// XML-special characters. The id field gets the given id instead. For example, a third int
        /// field becomes 33.
        /// </summary>
        static object Filled(Type type, int id)
        {
            object data = Activator.CreateInstance(type);
            int n = 0;
            foreach (FieldInfo f in type.GetFields())
            {
                n++;
                // The .5 fraction and the 678 ms make any lossy number or date format, or one tied
                // to culture, show up as an inequality after the round trip.
                object v = f.FieldType == typeof(int) ? (object)(n * 11) : f.FieldType == typeof(float) ? (object)(n + 0.5f)
                    : f.FieldType == typeof(DateTime) ? (object)new DateTime(2024, 1, 2, 3, 4, n, 678) : (object)("v" + n + " <&\"'>");
                f.SetValue(data, f.Name == "id" ? id : v);
            }
            return data;
        }

        // The same XML with each self-closing element written with an end tag.
        public static string Closed(string xml) { return Regex.Replace(xml, "<(\\w+)([^>]*)/>", "<$1$2></$1>"); }

        [Theory]
        [InlineData(typeof(XmlDataFileStruct), typeof(XmlDataFile), "m_setFile", "m_modifyFile")]
        [InlineData(typeof(XmlDataInjectorStruct), typeof(XmlDataInjector), "m_setInjector", "m_modifyInjector")]
        [InlineData(typeof(XmlDataPerfAlarmStruct), typeof(XmlDataPerfAlarm), "m_setFile", "m_modifyFile")]
        [InlineData(typeof(XmlDataPerformanceStruct), typeof(XmlDataPerformance), "m_setFile", "m_modifyFile")]
        [InlineData(typeof(XmlDataRunStruct), typeof(XmlDataRun), "m_setRun", "m_modifyRun")]
        [InlineData(typeof(XmlDataSchedulerStruct), typeof(XmlDataScheduler), "m_setFile", "m_modifyFile")]
        [InlineData(typeof(XmlDataTestStruct), typeof(XmlDataTest), "m_setTest", "m_modifyTest")]
        [InlineData(typeof(XmlDataUserStruct), typeof(XmlDataUser), "m_setUser", "m_modifyUser")]
        public void StructRoundTripsAndSetXmlRoutesByIdToSetOrModify(Type type, Type handlers, string setEvent, string modifyEvent)
        {
            // one carries id 5 and two carries id 0, and SetXml later sends them to modify and
            // set.
            object one = Filled(type, 5), two = Filled(type, 0);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Written under a culture with other date and decimal formats, read under the test's own.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string xml;
            try { xml = (string)type.GetMethod("ToXml").Invoke(one, null); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            object back = Activator.CreateInstance(type);
            type.GetMethod("FromXml").Invoke(back, new object[] { xml });
            // The two are compared as boxed values through their Equals, field by field.
            Assert.Equal(one, back);
            // Elements written with an end tag read the same as self-closing ones.
            type.GetMethod("FromXml").Invoke(back = Activator.CreateInstance(type), new object[] { Closed(xml) });
            Assert.Equal(one, back);

            // A typed array is built so it fits the parameter of ToArrayXml when that is invoked
            // through reflection.
            Array array = Array.CreateInstance(type, 2);
            array.SetValue(one, 0);
            array.SetValue(two, 1);
            string list = (string)type.GetMethod("ToArrayXml").Invoke(null, new object[] { array });
            Assert.Equal(new[] { one, two }, ((Array)type.GetMethod("FromArrayXml").Invoke(null, new object[] { list })).Cast<object>());
            Assert.Equal(new[] { one, two }, ((Array)type.GetMethod("FromArrayXml").Invoke(null, new object[] { Closed(list) })).Cast<object>());

            EventInfo set = handlers.GetEvent(setEvent), modify = handlers.GetEvent(modifyEvent);
            Delegate onSet = Handler(set.EventHandlerType, "set"), onModify = Handler(modify.EventHandlerType, "modify");
            // The target is null because these are static events.
            set.AddEventHandler(null, onSet);
            modify.AddEventHandler(null, onModify);
            // calls is cleared only once both handlers are attached, so it holds just the SetXml
            // calls below.
            calls.Clear();
            try
            {
                MethodInfo setXml = handlers.GetMethod("SetXml");
                Assert.Equal(one, setXml.Invoke(null, new object[] { xml }));
                Assert.Equal(two, setXml.Invoke(null, new object[] { type.GetMethod("ToXml").Invoke(two, null) }));
                // A number that does not parse reaches no handler, and the answer's id is -1.
                Assert.Equal(-1, type.GetField("id").GetValue(setXml.Invoke(null, new object[] { Regex.Replace(xml, "=\"\\d\\d+\"", "=\"x\"") })));
            }
            finally { set.RemoveEventHandler(null, onSet); modify.RemoveEventHandler(null, onModify); }
            // Four entries mean two events of two entries each, and none from the input whose
            // number failed to parse.
            Assert.Equal(4, calls.Count);
            Assert.Equal("modify", calls[0]);
            Assert.Equal("set", calls[2]);
            // The handler's parameters are matched to struct fields by name, ignoring case.
            // Argument i of the modify event must equal that field in one, and argument i of the
            // set event must equal it in two.
            ParameterInfo[] ps = set.EventHandlerType.GetMethod("Invoke").GetParameters();
            for (int i = 0; i < ps.Length; i++)
            {
                FieldInfo f = type.GetFields().Single(x => x.Name.ToLower() == ps[i].Name.ToLower());
                Assert.Equal(f.GetValue(one), ((object[])calls[1])[i]);
                Assert.Equal(f.GetValue(two), ((object[])calls[3])[i]);
            }
        }

        [Fact]
        public void FileWithoutScriptIsWritten()
        {
            // Left at its default, script still appears as an empty attribute, both alone and in
            // an array of one default element.
            Assert.Contains("script=\"\"", new XmlDataFileStruct().ToXml());
            Assert.Contains("script=\"\"", XmlDataFileStruct.ToArrayXml(new XmlDataFileStruct[1]));
        }
    }
}
