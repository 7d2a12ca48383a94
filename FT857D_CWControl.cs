/*
 * Sends Morse code by switching a serial port's DTR line on and off, and shows data arriving on
 * that port in a RichTextBox. createCW lowercases the text and turns each character into dots and
 * dashes through CW, adding a '¤' marker after each one. sendCW then plays that string on DTR,
 * with timings taken from the words-per-minute value. OpenPort applies the stored string settings
 * and opens the port. The DataReceived handler reads the port as text or as hex, depending on
 * CurrentTransmissionType, and passes the result to DisplayData, which draws it on the UI thread.
 * DisplayWindow must be set before OpenPort or any incoming data, because DisplayData calls Invoke
 * on it.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;

namespace FT857D_Library
{
    public class FT857D_CWControl
    {
        /// <summary>
        /// Created lazily by Instance, but the constructor is public, so other instances can also
        /// be made.
        /// </summary>
        private static FT857D_CWControl instance;                   // Singleton

        /// <summary>
        /// Indexed by (int)MessageType, so the order must match the enum: Incoming blue, Outgoing
        /// green, Normal black, Warning orange, Error red. A new enum member with no matching color
        /// makes DisplayData throw IndexOutOfRangeException, which it catches and shows in a
        /// message box.
        /// </summary>
        private Color[] MessageColor = { Color.Blue, Color.Green, Color.Black, Color.Orange, Color.Red };
        public enum MessageType
        {
            Incoming,
            Outgoing,
            Normal,
            Warning,
            Error
        };

        public enum TransmissionType
        {
            Text,
            Hex
        };

        /// <summary>
        /// One port is shared by OpenPort, the DataReceived handler, sendCW and callers of getport.
        /// </summary>
        SerialPort comPort = new SerialPort();
        /// <summary>
        /// These settings are kept as strings and parsed only in OpenPort. They must be valid for
        /// int.Parse or be names of the StopBits and Parity enums, otherwise OpenPort reports the
        /// parse error.
        /// </summary>
        private string _baudRate = "9600";
        private TransmissionType _transType;
        private string _parity = "None";
        private string _stopBits = "One";
        private string _dataBits = "8";
        private string _portName = string.Empty;
        private RichTextBox _displayWindow;


        public FT857D_CWControl()
        {
            // Subscribed once, here. SerialPort raises this event on a worker thread, which is why
            // DisplayData goes through Invoke.
            comPort.DataReceived += new SerialDataReceivedEventHandler(comPort_DataReceived);
        }
        public static FT857D_CWControl Instance
        {
            get
            {
                if (instance == null)
                    instance = new FT857D_CWControl();
                return instance;
            }
        }

        /// <summary>
        /// Gives callers the same SerialPort instance that this class opens, closes and keys.
        /// </summary>
        public SerialPort getport()
        {
            return comPort;
        }



        // Property for port name
        public string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }
        // Close the port
        public void ClosePort()
        {
            comPort.Close();
        }

        // Open COM port using current settings
        public SerialPort OpenPort()
        {
            try
            {
                // First check if the port is already open
                // If its open, then close it
                if (comPort.IsOpen == true)
                    comPort.Close();

                // These settings are applied only after any open port has been closed above. If a
                // parse fails, the port stays closed and the error goes to the display window.
                comPort.BaudRate = int.Parse(_baudRate);
                comPort.DataBits = int.Parse(_dataBits);
                comPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), _stopBits);
                comPort.Parity = (Parity)Enum.Parse(typeof(Parity), _parity);
                comPort.PortName = _portName;
                comPort.Open();

                // Display message
                DisplayData(MessageType.Normal, "Port to CW opened at " + DateTime.Now + "\n");
            }
            catch (Exception e)
            {
                DisplayData(MessageType.Error, e.Message);
            }
            // The port is returned even when opening failed, so callers should check IsOpen.
            return this.comPort;
        }

        // Display Data in the Window
        [STAThread]
        private void DisplayData(MessageType type, string msg)
        {

            try
            {
                // Invoke runs the delegate on the thread that owns the window and blocks the
                // calling thread, such as the serial event thread, until the delegate has
                // finished.
                _displayWindow.Invoke(new EventHandler(delegate
                {
                    // The selection is cleared and the bold font and message color are set at the
                    // caret, so the text appended next takes that style.
                    _displayWindow.SelectedText = string.Empty;
                    _displayWindow.SelectionFont = new Font(_displayWindow.SelectionFont, FontStyle.Bold);
                    _displayWindow.SelectionColor = MessageColor[(int)type];
                    _displayWindow.AppendText(msg);
                    _displayWindow.ScrollToCaret();
                }));
            }
            catch (Exception a)
            {
                // Any failure here, including a null DisplayWindow, is shown in a message box and
                // not passed on to the caller.
                MessageBox.Show(a.ToString());
            }
        }

        // Output window property
        public RichTextBox DisplayWindow
        {
            get { return _displayWindow; }
            set { _displayWindow = value; }
        }

        // Indicates how to show received data [Text / Hex]
        public TransmissionType CurrentTransmissionType
        {
            get { return _transType; }
            set { _transType = value; }
        }


        // DataReceived event handler
        private void comPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string returnMessage;
            // Determine if text or hex
            switch (CurrentTransmissionType)
            {
                // Text mode decodes the waiting bytes with the port's encoding. Hex mode reads the
                // raw bytes instead.
                case TransmissionType.Text:

                    // Read the data waiting in the buffer
                    returnMessage = comPort.ReadExisting();
                    // Display the text to the user
                    DisplayData(MessageType.Incoming, returnMessage + "\n");
                    break;

                case TransmissionType.Hex:
                    // Get the number of bytes in the buffer
                    int bytes = comPort.BytesToRead;
                    // Create a byte array to hold the awaiting data
                    byte[] comBuffer = new byte[bytes];
                    // Read the data and store it
                    comPort.Read(comBuffer, 0, bytes);
                    // Display the data to the user
                    DisplayData(MessageType.Incoming, ByteToHex(comBuffer) + "\n");
                    break;

                // Neither named enum value reaches this branch. It only catches cast values that
                // are outside the enum, and reads them as text.
                default:
                    returnMessage = comPort.ReadExisting();
                    // Display the text to the user
                    DisplayData(MessageType.Incoming, returnMessage + "\n");
                    break;
            }
        }
        // Convert hex string to bytes
        private byte[] HexToByte(string msg)
        {
            // Remove any spaces from the string
            msg = msg.Replace(" ", "");
            // Create a byte array the length of the 
            // input string divided by 2
            byte[] comBuffer = new byte[msg.Length / 2];
            // Loop through the length of the provided 
            // string and convert each set of characters
            // as hex values
            for (int i = 0; i < msg.Length; i += 2)
                // Convert each set of 2 character to a byte
                // and add to the array
                comBuffer[i / 2] = Convert.ToByte(msg.Substring(i, 2), 16);
            // Return the array
            return comBuffer;
        }
        // Convert bytes to hex string
        private string ByteToHex(byte[] comByte)
        {
            // Room for three characters per byte: two hex digits and a space.
            StringBuilder builder = new StringBuilder(comByte.Length * 3);

            // Example: byte 10 gives "a", padded to "0a", then "0a "; ToUpper then makes it "0A ".
            // So {0x0A, 0xFF} becomes "0A FF ", with a trailing space.
            foreach (byte data in comByte)
                builder.Append(Convert.ToString(data, 16).PadLeft(2, '0').PadRight(3, ' '));

            return builder.ToString().ToUpper();
        }

        /// <summary>
        /// Only lowercase letters, digits, '.', ',', '/' and space are matched. Every other
        /// character, including uppercase letters, returns an empty string, so it sends nothing but
        /// still gets the '¤' separator in createCW.
        /// </summary>
        private string CW(char letter)
        {
            string code = "";

            switch (letter)
            {
                case 'a':
                    code = ".-";
                    break;
                case 'b':
                    code = "-...";
                    break;
                case 'c':
                    code = "-.-.";
                    break;
                case 'd':
                    code = "-..";
                    break;
                case 'e':
                    code = ".";
                    break;
                case 'f':
                    code = "..-.";
                    break;
                case 'g':
                    code = "--.";
                    break;
                case 'h':
                    code = "....";
                    break;
                case 'i':
                    code = "..";
                    break;
                case 'j':
                    code = ".---";
                    break;
                case 'k':
                    code = "-.-";
                    break;
                case 'l':
                    code = ".-..";
                    break;
                case 'm':
                    code = "--";
                    break;
                case 'n':
                    code = "-.";
                    break;
                case 'o':
                    code = "---";
                    break;
                case 'p':
                    code = ".--.";
                    break;
                case 'q':
                    code = "--.-";
                    break;
                case 'r':
                    code = ".-.";
                    break;
                case 's':
                    code = "...";
                    break;
                case 't':
                    code = "-";
                    break;
                case 'u':
                    code = "..-";
                    break;
                case 'v':
                    code = "...-";
                    break;
                case 'w':
                    code = ".--";
                    break;
                case 'x':
                    code = "-..-";
                    break;
                case 'y':
                    code = "-.--";
                    break;
                case 'z':
                    code = "--..";
                    break;
                case '1':
                    code = ".----";
                    break;
                case '2':
                    code = "..---";
                    break;
                case '3':
                    code = "...--";
                    break;
                case '4':
                    code = "....-";
                    break;
                case '5':
                    code = ".....";
                    break;
                case '6':
                    code = "-....";
                    break;
                case '7':
                    code = "--...";
                    break;
                case '8':
                    code = "---..";
                    break;
                case '9':
                    code = "----.";
                    break;
                case '0':
                    code = "-----";
                    break;
                case '.':
                    code = ".-.-.-";
                    break;
                case ',':
                    code = "--..--";
                    break;
                case '/':
                    code = "-..-.";
                    break;
                case ' ':
                    // A space is kept as " " so that sendCW pauses for a word gap at that point.
                    code = " ";
                    break;
                // The punctuation listed below falls through with an empty code, exactly as the
                // default case does.
                case '!':
                    break;
                case '"':
                    break;
                case '#':
                    break;
                case '$':
                    break;
                case '%':
                    break;
                case '&':
                    break;
                case '\'':
                    break;
                case '(':
                    break;
                case ')':
                    break;
                case '*':
                    break;
                case '+':
                    break;
                case '-':
                    break;
                default:
                    break;
            }

            return code;
        }

        public void createCW(string text, int wpm)
        {
            // Needed because CW matches only lowercase letters.
            text = text.ToLower();
            // Dit length in milliseconds is 1200 / wpm. For example, 20 wpm gives 60 ms. This is
            // integer division, so a wpm of 0 throws DivideByZeroException here, outside sendCW's
            // try, and a wpm above 1200 gives 0 ms.
            int dit = 1200 / wpm;
            string cwtext = "";
            char[] letters = text.ToCharArray();
            for (int i = 0; i < letters.Length; i++)
            {
                // Example: "sos" builds "...¤---¤...¤".
                cwtext = cwtext + CW(letters[i]);
                cwtext = cwtext + "¤";
                
            }
            // Runs on the caller's thread and sleeps for the whole message, so the caller is
            // blocked until sending ends.
            sendCW(cwtext, dit);

        }
        private void sendCW(string cwtext, int dit)
        {
            
                try
                {
                    // Every symbol is followed by one more dit of silence. That gives 1 dit
                    // between elements and 1 + (3 + 1) = 5 dits between letters. For "a b", the
                    // silence between 'a' and 'b' is 1 + 4 + (5 + 1) + 4 = 15 dits, which is 900
                    // ms at 20 wpm.
                    int dah = 3 * dit;
                    int inter = 5 * dit;

                    // If the port is closed, it is opened with whatever settings comPort currently
                    // holds, not re-read from the string fields.
                    if (!comPort.IsOpen) comPort.Open();
                    char[] charCW = cwtext.ToCharArray();

                    for (int i = 0; i < charCW.Length; i++)
                    {
                        switch (charCW[i])
                        {
                            case '.':
                                // Holding DTR high keys the rig for the length of the element.
                                comPort.DtrEnable = true;
                                Thread.Sleep(dit);
                                comPort.DtrEnable = false;
                                break;
                            case '-':
                                comPort.DtrEnable = true;
                                Thread.Sleep(dah);
                                comPort.DtrEnable = false;
                                break;
                            case '¤':
                                Thread.Sleep(dah);
                                break;
                            case ' ':
                                Thread.Sleep(inter);
                                break;
                            // Unrecognised characters send nothing, but they still get the
                            // trailing dit of silence.
                            default:
                                break;
                        }
                        Thread.Sleep(dit);
                    }
                    // Closes the port even if OpenPort had opened it beforehand, so DataReceived
                    // stops firing after a message has been sent.
                    comPort.Close();
                }
                catch
                {
                    // Any exception, including a failed open or a missing port name, ends the
                    // message and shows this text.
                    MessageBox.Show("You have to connect a CW Com Port.");
                }
            



        }

    }
}
