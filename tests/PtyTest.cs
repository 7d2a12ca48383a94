/*
 * Gives each test a fresh temp folder and a socat process linking two ptys. It opens the radio end
 * as a SerialPort and forces the RichTextBox's handle to be created. Parallel runs are disabled
 * because the controllers are shared singletons. Read blocks until it has the requested bytes.
 * RaiseDataReceived waits for input and then invokes SerialPort's protected handler by reflection.
 * Dispose closes the library ports before the radio end, then kills socat and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FT857D_Library.Tests
{
    // A linked pty pair from socat: the library opens LibraryEnd, the test reads and writes Radio.
    public abstract class PtyTest : IDisposable
    {
        readonly Process socat;
        /// <summary>
        /// A new GUID per instance keeps each test's links and logs apart.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        protected readonly string LibraryEnd;
        protected readonly SerialPort Radio;
        protected readonly RichTextBox Window = new RichTextBox();

        protected PtyTest()
        {
            Directory.CreateDirectory(Folder);
            LibraryEnd = Path.Combine(Folder, "library");
            string radioEnd = Path.Combine(Folder, "radio");
            // raw,echo=0 passes bytes unchanged and never echoes them back into reads.
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + LibraryEnd + " pty,raw,echo=0,link=" + radioEnd);
            // Polls up to 500 × 10 ms, about 5 s, for both links. It proceeds even if they never
            // appear.
            for (int i = 0; i < 500 && !(File.Exists(LibraryEnd) && File.Exists(radioEnd)); i++)
                Thread.Sleep(10);
            // After 3000 ms, Read throws TimeoutException instead of hanging when expected bytes
            // never come.
            Radio = new SerialPort(radioEnd) { ReadTimeout = 3000 };
            Radio.Open();
            // Reading Handle creates the native control.
            Assert.NotEqual(IntPtr.Zero, Window.Handle);
        }

        protected byte[] Read(int count)
        {
            byte[] block = new byte[count];
            // A Read may return fewer bytes than asked. For example, with count 5, a first Read of
            // 2 leads to a request for 3 at offset 2.
            for (int n = 0; n < count; )
                n += Radio.Read(block, n, count - n);
            return block;
        }

        // Mono never raises DataReceived: once the bytes have arrived, raise it as the serial driver would.
        protected static void RaiseDataReceived(SerialPort port, int count)
        {
            // Polls up to 300 × 10 ms, about 3 s, and then raises the event whether or not all the
            // bytes arrived.
            for (int i = 0; i < 300 && port.BytesToRead < count; i++)
                Thread.Sleep(10);
            // The event-args constructor is non-public, so it is reached by reflection.
            object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null);
            typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(SerialDataReceivedEventArgs) }, null).Invoke(port, new[] { args });
        }

        public void Dispose()
        {
            FT857D_CatControl.Instance.ClosePort();
            FT857D_CWControl.Instance.ClosePort();
            Radio.Close();
            socat.Kill();
            Window.Dispose();
            // The recursive delete also removes the links and dtr.log.
            Directory.Delete(Folder, true);
        }
    }
}
