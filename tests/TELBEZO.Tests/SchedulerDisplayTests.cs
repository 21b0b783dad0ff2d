/*
 * Renders the SchedulerDisplay timeline into a bitmap from a fixed overlap status document and
 * checks pixel colours at computed positions. It does this in both the packed and the stacked draw
 * mode, and it also checks the scroll width for a preview of several blocks. A last test calls the
 * control's private COM register and unregister hooks through reflection and inspects the registry
 * keys they write.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using TELBEZO.SYTAREX.OverlapEngine;
using Xunit;

namespace TELBEZO.Tests
{
    public class SchedulerDisplayTests
    {
        /// <summary>
        /// A fixed instant keeps every generated timestamp and offset reproducible.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Builds one entry that begins offset seconds after T0 and lasts duration seconds; for B
        /// at 40 with 30, BeginUTC is T0 plus 40 s and EndUTC is T0 plus 70 s.
        /// </summary>
        static string Entry(string id, int offset, int duration)
        {
            return string.Format("<MethodResource ID=\"{0}\" Index=\"1\" MethodStartUTC=\"{1:o}\" BeginUTC=\"{2:o}\" EndUTC=\"{3:o}\" Offset=\"0\" Duration=\"{4}\"/>",
                id, T0, T0.AddSeconds(offset), T0.AddSeconds(offset + duration), duration);
        }

        // A from 0 s and B from 40 s, each 30 s on the instrument and 10 s on the PAL.
        static readonly string Status = "<OverlapStatus><Instrument>" + Entry("A", 0, 30) + Entry("B", 40, 30) +
            "</Instrument><PAL>" + Entry("A", 0, 10) + Entry("B", 40, 10) + "</PAL><Resource/></OverlapStatus>";

        static Bitmap Render(string drawMode, string status = null)
        {
            int scrollWidth;
            return Render(drawMode, status, out scrollWidth);
        }

        /// <summary>
        /// Selects the draw mode by combo index, 1 for Stacked and 0 for anything else, draws the
        /// first 400 by 150 pixels of the timeline and reports its AutoScrollMinSize width.
        /// </summary>
        static Bitmap Render(string drawMode, string status, out int scrollWidth)
        {
            using (SchedulerDisplay display = new SchedulerDisplay())
            {
                display.OverlapStatusXml = status ?? Status;
                ((ComboBox)display.Controls.Find("cboDrawMode", true)[0]).SelectedIndex = drawMode == "Stacked" ? 1 : 0;
                ScrollableControl timeline = (ScrollableControl)display.Controls.Find("overlapEngineDisplay", true)[0];
                Bitmap bitmap = new Bitmap(400, 150);
                timeline.DrawToBitmap(bitmap, new Rectangle(0, 0, 400, 150));
                scrollWidth = timeline.AutoScrollMinSize.Width;
                return bitmap;
            }
        }

        /// <summary>
        /// Compares ARGB values because Color equality also compares names, and a known colour
        /// never equals a colour read back from a bitmap.
        /// </summary>
        static void AssertColor(Color expected, Color actual)
        {
            Assert.Equal(expected.ToArgb(), actual.ToArgb());
        }

        // At zoom 2 one second is two pixels: B's instrument bar spans x 80..140.
        [Fact]
        public void PackedDrawsBothInstrumentEntriesOnTheFirstRow()
        {
            using (Bitmap bitmap = Render("Packed"))
            {
                // x 45 is 22.5 s, inside A's instrument bar from 0 to 30 s, and x 125 is 62.5 s,
                // inside B's bar; on row y 66, x 95 is 47.5 s, inside B's PAL entry from 40 to 50
                // s.
                AssertColor(Color.LightSalmon, bitmap.GetPixel(45, 36));
                AssertColor(Color.MediumAquamarine, bitmap.GetPixel(125, 36));
                AssertColor(Color.MediumAquamarine, bitmap.GetPixel(95, 66));
            }
        }

        [Fact]
        public void StackedDrawsEachInstrumentEntryOnItsOwnRowAboveItsPalEntries()
        {
            using (Bitmap bitmap = Render("Stacked"))
            {
                AssertColor(Color.LightSalmon, bitmap.GetPixel(45, 36));
                // In stacked mode the first row is Black where B's bar would be, because B has its
                // own row at y 96 with its PAL entry below it.
                AssertColor(Color.Black, bitmap.GetPixel(125, 36));
                AssertColor(Color.MediumAquamarine, bitmap.GetPixel(125, 96));
                AssertColor(Color.MediumAquamarine, bitmap.GetPixel(95, 126));
            }
        }

        [Fact]
        public void StackedJoinsPalEntriesThatTouch()
        {
            // A's second PAL entry begins when its first ends.
            string status = Status.Replace(Entry("B", 40, 10), Entry("A", 10, 10));
            using (Bitmap bitmap = Render("Stacked", status))
            {
                // x 30 is 15 s, inside A's second PAL entry, on the row where stacked mode puts
                // A's PAL entries.
                AssertColor(Color.LightSalmon, bitmap.GetPixel(30, 66));
            }
        }

        [Fact]
        public void ScrollWidthCoversTheWidestOfSeveralBlocks()
        {
            // The first block spans 70 s, the last one 30 s.
            string status = "<OverlapPreview>" + Status + Status.Replace(Entry("B", 40, 30), "").Replace(Entry("B", 40, 10), "") + "</OverlapPreview>";
            foreach (string drawMode in new[] { "Packed", "Stacked" })
            {
                int scrollWidth;
                using (Render(drawMode, status, out scrollWidth))
                    Assert.Equal(141, scrollWidth);
            }
        }

        /// <summary>
        /// Runs every static non-public method of SchedulerDisplay marked with the given attribute,
        /// passing the control's type as its one argument.
        /// </summary>
        static void Invoke(Type attribute)
        {
            foreach (MethodInfo m in typeof(SchedulerDisplay).GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (m.IsDefined(attribute, false))
                    m.Invoke(null, new object[] { typeof(SchedulerDisplay) });
            }
        }

        [Fact]
        public void RegisterWritesTheControlKeysAndUnregisterRemovesThem()
        {
            string clsid = @"CLSID\" + typeof(SchedulerDisplay).GUID.ToString("B");
            Invoke(typeof(ComRegisterFunctionAttribute));
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(clsid))
            {
                Assert.NotNull(key.OpenSubKey("Control"));
                Assert.Equal("131457", key.OpenSubKey("MiscStatus").GetValue(""));
                Assert.Equal("{6e1f3a52-9c4b-4d1e-a7c2-3b5d8f0e4a61}", key.OpenSubKey("TypeLib").GetValue(""));
                Assert.Equal("1.0", key.OpenSubKey("Version").GetValue(""));
            }
            Invoke(typeof(ComUnregisterFunctionAttribute));
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(clsid))
            {
                // After unregistering, the CLSID key is expected to remain, but with no subkeys
                // left.
                Assert.Empty(key.GetSubKeyNames());
            }
        }
    }
}
