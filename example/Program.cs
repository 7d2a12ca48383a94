/*
 * Runs one scripted session against the radio once the form is shown, then exits. It opens the CAT
 * port, sets the receive and transmit frequencies, sets the mode, reads the receive side, keys and
 * unkeys PTT and turns split off. It then sends the CW text on the second port. Both controllers
 * are singletons that log into the same RichTextBox, and its text is copied to the console at the
 * end.
 */
using System;
using System.Windows.Forms;
using FT857D_Library;

namespace FT857D_Example
{
    // Usage: FT857D_Example CATPORT CWPORT "RX FREQ" "TX FREQ" MODE "CW TEXT" WPM
    // e.g.   FT857D_Example COM3 COM4 "01 40 74 00" "01 40 75 00" USB "cq de la1abc" 20
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form();
            RichTextBox window = new RichTextBox { Dock = DockStyle.Fill };
            form.Controls.Add(window);
            FT857D_CatControl cat = FT857D_CatControl.Instance;
            FT857D_CWControl cw = FT857D_CWControl.Instance;
            cat.DisplayWindow = window;
            cw.DisplayWindow = window;

            // The steps run in Shown rather than before Application.Run, so the window and its
            // handle already exist when the controllers log to it.
            form.Shown += delegate
            {
                cat.CurrentTransmissionType = FT857D_CatControl.TransmissionType.Hex;
                cat.PortName = args[0];
                cat.OpenPort();
                cat.WriteRx(args[2]);
                // WriteTx sits between two ToggleVFO calls, so the toggle state ends where it
                // started.
                cat.ToggleVFO();
                cat.WriteTx(args[3]);
                cat.ToggleVFO();
                cat.SetMode(args[4]);
                cat.ReadRx();
                cat.PTT_On();
                cat.PTT_Off();
                cat.SetSplitOff();
                cw.PortName = args[1];
                cw.OpenPort();
                // args[6] must parse as an integer, or int.Parse throws FormatException inside the
                // handler.
                cw.createCW(args[5], int.Parse(args[6]));
                cat.ClosePort();
                cw.ClosePort();
                // Echoes the whole log to stdout. Closing the form then ends Application.Run, so
                // Main returns.
                Console.Write(window.Text);
                form.Close();
            };
            Application.Run(form);
        }
    }
}
