/*
 * Tests for CMainEngine's preview planning, read from data files in a data folder next to the test
 * assembly. The Preview helper makes a fresh engine for each call, initializes it for preview and
 * always disposes it. The tests check the order of methods, gaps and durations, overlap during a
 * long wait, and the handling of a bad atom and of an unknown action-block type. They also check
 * that initialization refuses an empty LatestPAL and a second call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using TELBEZO.SYTAREX.Overlap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELBEZO.Tests
{
    public class PreviewTests
    {
        internal static string Data(string name)
        {
            // CodeBase is turned into a local path, so the data folder is looked for beside the
            // assembly file as built, not where it was loaded from.
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(new Uri(typeof(PreviewTests).Assembly.CodeBase).LocalPath), "data", name));
        }

        /// <summary>
        /// The sample timing with one more action block, of the given type, on the INJECT atom.
        /// </summary>
        internal static string TimingWithBlockOnInject(string type)
        {
            // If timing.xml lacks this exact self-closing INJECT element, Replace changes nothing
            // and the timing comes back unaltered.
            return Data("timing.xml").Replace("<ATOM value=\"INJECT(SL.Volume,Injector)\" Type=\"PAL\"/>",
                "<ATOM value=\"INJECT(SL.Volume,Injector)\" Type=\"PAL\"><ActionBlock Index=\"5\" Type=\"" + type + "\" Property=\"Offset\" Value=\"2.2\"/></ATOM>");
        }

        /// <summary>
        /// A null timing means the sample timing.xml is used.
        /// </summary>
        static palParseMethod Preview(string methodList, out string overlapPreview, string timing = null)
        {
            CMainEngine engine = new CMainEngine();
            try
            {
                engine.InitializeForPreview(Data("latest-pal.xml"), timing ?? Data("timing.xml"));
                return engine.Preview(methodList, out overlapPreview);
            }
            finally
            {
                engine.Dispose();
            }
        }

        static DateTime Utc(XmlNode node, string attribute)
        {
            string text = node.Attributes[attribute].Value;
            // The attribute must be UTC with seven fractional digits and a trailing Z, such as a
            // value ending in ".0000000Z", before it is parsed.
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.\d{7}Z$", text);
            return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Utc);
        }

        [Fact]
        public void GoodListIsPlannedOneMethodAfterTheOther()
        {
            string xml;
            Assert.Equal(palParseMethod.OK, Preview(Data("method-list.xml"), out xml));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNodeList instrument = doc.SelectNodes("/OverlapStatus/Instrument/MethodResource");
            // Two Instrument entries are expected, Sample-1 then Sample-2, with the second
            // beginning at least 6 seconds after the first ends.
            Assert.Equal(2, instrument.Count);
            Assert.Equal("Sample-1", instrument[0].Attributes["ID"].Value);
            Assert.Equal("Sample-2", instrument[1].Attributes["ID"].Value);
            Assert.True(Utc(instrument[1], "BeginUTC") >= Utc(instrument[0], "EndUTC").AddSeconds(6));
            // Four PAL method resources are expected in all for the two methods.
            Assert.Equal(4, doc.SelectNodes("/OverlapStatus/PAL/MethodResource").Count);
            XmlNodeList resources = doc.SelectNodes("/OverlapStatus/Resource/MethodResource");
            Assert.Equal(2, resources.Count);
            foreach (XmlNode resource in resources)
            {
                // Each Resource entry must have an index from 1 to 6 and last exactly 2.05 seconds
                // from BeginUTC to EndUTC.
                Assert.InRange(int.Parse(resource.Attributes["ResourceIndex"].Value), 1, 6);
                Assert.Equal(Utc(resource, "BeginUTC").AddSeconds(2.05), Utc(resource, "EndUTC"));
            }
        }

        [Fact]
        public void NextMethodIsPlannedInsideALongWaitOnTheNextPlace()
        {
            string xml;
            // Raising WAIT_OVL from 2 to 20 must let Sample-2 start its first PAL step before
            // Sample-1 begins its third, on resource index 2.
            Assert.Equal(palParseMethod.OK, Preview(Data("method-list.xml").Replace("WAIT_OVL(2)", "WAIT_OVL(20)"), out xml));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNode firstOfSecond = doc.SelectSingleNode("/OverlapStatus/PAL/MethodResource[@ID='Sample-2' and @Index='1']");
            XmlNode lastOfFirst = doc.SelectSingleNode("/OverlapStatus/PAL/MethodResource[@ID='Sample-1' and @Index='3']");
            Assert.True(Utc(firstOfSecond, "BeginUTC") < Utc(lastOfFirst, "BeginUTC"));
            Assert.Equal("2", doc.SelectSingleNode("/OverlapStatus/Resource/MethodResource[@ID='Sample-2']/@ResourceIndex").Value);
        }

        [Fact]
        public void ActionBlockOfAnUnknownTypeIsLeftOut()
        {
            string xml;
            // Adding a block of type Robot on INJECT must leave the PAL entry count at 4, the same
            // as without it.
            Assert.Equal(palParseMethod.OK, Preview(Data("method-list.xml"), out xml, TimingWithBlockOnInject("Robot")));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            Assert.Equal(4, doc.SelectNodes("/OverlapStatus/PAL/MethodResource").Count);
        }

        [Fact]
        public void MalformedAtomGivesBadAtomAndAnEmptyPreview()
        {
            string xml;
            // Removing the parentheses breaks the name(...) form of the atom, so parsing gives
            // BadAtom and the preview XML is the empty string.
            Assert.Equal(palParseMethod.BadAtom, Preview(Data("method-list.xml").Replace("WASH(Wash1)", "WASH Wash1"), out xml));
            Assert.Equal(string.Empty, xml);
        }

        [Fact]
        public void EmptyLatestPalIsRefused()
        {
            CMainEngine engine = new CMainEngine();
            try
            {
                // An empty LatestPAL must be refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => engine.InitializeForPreview("", Data("timing.xml")));
            }
            finally
            {
                engine.Dispose();
            }
        }

        [Fact]
        public void SecondInitializeForPreviewIsRefused()
        {
            CMainEngine engine = new CMainEngine();
            try
            {
                engine.InitializeForPreview(Data("latest-pal.xml"), Data("timing.xml"));
                // A second InitializeForPreview on the same engine must throw COMException.
                Assert.Throws<COMException>(() => engine.InitializeForPreview(Data("latest-pal.xml"), Data("timing.xml")));
            }
            finally
            {
                engine.Dispose();
            }
        }
    }
}
