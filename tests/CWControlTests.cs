using Xunit;

namespace FT857D_Library.Tests
{
    public class CWControlTests : PtyTest
    {
        readonly FT857D_CWControl cw = FT857D_CWControl.Instance;

        public CWControlTests()
        {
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
            RaiseDataReceived(cw.getport(), 4);
            Assert.Contains("QRZ?", Window.Text);
        }
    }
}
