/*
 * Checks the five-byte block the CAT singleton writes for each command, read back on the radio end
 * of the pty pair. It also checks how received bytes appear in the window. The constructor opens
 * the port and consumes the block that opening sends, so every test starts with nothing pending on
 * the radio side. Because the instance is shared across tests, tests that depend on
 * CurrentTransmissionType set it themselves.
 */
using System;
using System.IO.Ports;
using Xunit;

namespace FT857D_Library.Tests
{
    public class CatControlTests : PtyTest
    {
        readonly FT857D_CatControl cat = FT857D_CatControl.Instance;
        readonly byte[] opened;

        public CatControlTests()
        {
            cat.DisplayWindow = Window;
            cat.PortName = LibraryEnd;
            cat.OpenPort();
            // Without this read, the first Read(5) in a test would return the opening block
            // instead of the command's own block.
            opened = Read(5);
        }

        [Fact]
        public void OpenPortReportsAndTurnsSplitOn()
        {
            Assert.Contains("Port to CAT opened", Window.Text);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x02 }, opened);
        }

        [Fact]
        public void OpenPortShowsTheErrorOfABadPort()
        {
            // The test captures the exact message SerialPort throws for an empty name, so it never
            // hardcodes framework text.
            string error = null;
            try
            {
                new SerialPort().PortName = "";
            }
            catch (ArgumentException e)
            {
                error = e.Message;
            }
            // The window is cleared first so that the equality check sees only the error message.
            Window.Clear();
            cat.PortName = "";
            cat.OpenPort();
            Assert.Equal(error, Window.Text);
            Assert.False(cat.getport().IsOpen);
        }

        [Fact]
        public void WriteRxAndWriteTxSetTheFrequency()
        {
            // The four hex pairs become the first four bytes, with 0x01 last. WriteTx is expected
            // to produce the identical block.
            cat.WriteRx("01 40 74 00");
            Assert.Equal(new byte[] { 0x01, 0x40, 0x74, 0x00, 0x01 }, Read(5));
            cat.WriteTx("01 40 74 00");
            Assert.Equal(new byte[] { 0x01, 0x40, 0x74, 0x00, 0x01 }, Read(5));
        }

        [Fact]
        public void SetModeSendsTheModeByte()
        {
            // The two arrays are parallel. For example, "USB" at index 3 expects the block 01 00
            // 00 00 07.
            string[] modes = { "AM", "FM", "LSB", "USB", "CW" };
            byte[] codes = { 0x04, 0x08, 0x00, 0x01, 0x02 };
            for (int i = 0; i < modes.Length; i++)
            {
                cat.SetMode(modes[i]);
                Assert.Equal(new byte[] { codes[i], 0x00, 0x00, 0x00, 0x07 }, Read(5));
            }
        }

        [Fact]
        public void ToggleVFOSendsItsBlock()
        {
            cat.ToggleVFO();
            Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x81 }, Read(5));
        }

        [Fact]
        public void SetSplitOffSendsItsBlock()
        {
            cat.SetSplitOff();
            Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x82 }, Read(5));
        }

        [Fact]
        public void PTTOnAndOffSendTheirBlocks()
        {
            cat.PTT_On();
            Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x08 }, Read(5));
            cat.PTT_Off();
            Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x88 }, Read(5));
        }

        [Fact]
        public void ReceivedDataShowsAsHexOrText()
        {
            // In Hex mode, the bytes are expected as two-digit groups separated by spaces. In Text
            // mode they appear as characters. Contains is used because the window accumulates
            // text.
            cat.CurrentTransmissionType = FT857D_CatControl.TransmissionType.Hex;
            Radio.Write(new byte[] { 0x01, 0x40, 0x74, 0x00, 0x01 }, 0, 5);
            RaiseDataReceived(cat.getport(), 5);
            Assert.Contains("01 40 74 00 01", Window.Text);
            cat.CurrentTransmissionType = FT857D_CatControl.TransmissionType.Text;
            Radio.Write("FT-857D");
            RaiseDataReceived(cat.getport(), 7);
            Assert.Contains("FT-857D", Window.Text);
        }

        [Fact]
        public void ReadRxAndReadTxAskTheRadio()
        {
            cat.CurrentTransmissionType = FT857D_CatControl.TransmissionType.Hex;
            // ReadRx and ReadTx are both expected to send 00 00 00 00 03. Clearing the window on
            // each pass stops the second check from passing on the first pass's text.
            foreach (Action read in new Action[] { cat.ReadRx, cat.ReadTx })
            {
                Window.Clear();
                read();
                Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x03 }, Read(5));
                Radio.Write(new byte[] { 0x01, 0x40, 0x74, 0x00, 0x01 }, 0, 5);
                RaiseDataReceived(cat.getport(), 5);
                Assert.Contains("01 40 74 00 01", Window.Text);
            }
        }

        [Fact]
        public void ClosePortClosesThePort()
        {
            // Dispose calls ClosePort again afterwards, so closing an already closed port also
            // runs here.
            cat.ClosePort();
            Assert.False(cat.getport().IsOpen);
        }
    }
}
