/*
 * Tests the CW keyer singleton over the socat pty pair. Before opening the port, the constructor
 * points SERIAL_LINES_LOG at dtr.log in the test folder. The keying test reads the line timings
 * from that file.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace FT857D_Library.Tests
{
    public class CWControlTests : PtyTest
    {
        readonly FT857D_CWControl cw = FT857D_CWControl.Instance;
        readonly string log;

        public CWControlTests()
        {
            log = Path.Combine(Folder, "dtr.log");
            // Each line of this file is later parsed with its third space-separated field as a
            // time.
            System.Environment.SetEnvironmentVariable("SERIAL_LINES_LOG", log);
            cw.DisplayWindow = Window;
            cw.PortName = LibraryEnd;
            cw.OpenPort();
        }

        [Fact]
        public void OpenPortReports()
        {
            Assert.Contains("Port to CW opened", Window.Text);
            Assert.True(cw.getport().IsOpen);
        }

        [Fact]
        public void ReceivedTextShows()
        {
            Radio.Write("QRZ?");
            // Waits until the four bytes of "QRZ?" are readable before the event is raised.
            RaiseDataReceived(cw.getport(), 4);
            Assert.Contains("QRZ?", Window.Text);
        }

        [Fact]
        public void CreateCWKeysMorseOnTheDTRLine()
        {
            cw.createCW("SOS", 20);
            // Eighteen times give nine on/off pairs, one pair per element of S, O, S.
            long[] times = File.ReadAllLines(log).Select(line => long.Parse(line.Split(' ')[2])).ToArray();
            Assert.Equal(18, times.Length);
            // On durations are each odd entry minus the even entry before it.
            long[] on = Enumerable.Range(0, 9).Select(i => times[2 * i + 1] - times[2 * i]).ToArray();
            // The midpoint splits dots from dashes. For example, on times of 60 and 180 give a
            // middle of 120, so 60 becomes '.' and 180 becomes '-'.
            long middle = (on.Min() + on.Max()) / 2;
            Assert.Equal("...---...", new string(on.Select(t => t < middle ? '.' : '-').ToArray()));
            Assert.True(on.Max() > 2 * on.Min());

            // "!" must add no lines, so the log still holds 18.
            cw.createCW("!", 20);
            Assert.Equal(18, File.ReadAllLines(log).Length);
        }
    }
}
