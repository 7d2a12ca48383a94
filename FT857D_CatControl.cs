using System;
using System.Text;
using System.IO.Ports;
using System.Drawing;
using System.Windows.Forms;


namespace FT857D_Library
{

    /// <summary>
    /// Sends CAT commands as five-byte blocks: four parameter bytes, then the command byte last.
    /// Replies are shown in DisplayWindow.
    /// </summary>
    public class FT857D_CatControl
    {
        static FT857D_CatControl instance;
        private TransmissionType _transType;
        public enum MessageType { Incoming, Outgoing, Normal, Warning, Error }
        public enum TransmissionType { Text, Hex }
        private RichTextBox _displayWindow;
        private string _baudRate = "9600";
        private string _parity = "None";
        private string _stopBits = "One";
        private string _dataBits = "8";
        private string _portName = string.Empty;
        /// <summary>
        /// Indexed by (int)MessageType, so the order must match that enum.
        /// </summary>
        Color[] MessageColor = { Color.Blue, Color.Green, Color.Black, Color.Orange, Color.Red };

        SerialPort comPort = new SerialPort();

        public FT857D_CatControl()
        {
            comPort.DataReceived += new SerialDataReceivedEventHandler(comPort_DataReceived);
        }

        public static FT857D_CatControl Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FT857D_CatControl();
                }
                return instance;
            }

        }

        public SerialPort getport()
        {
            return comPort;
        }
        public string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }

        public void ClosePort()
        {
            comPort.Close();

        }

        public SerialPort OpenPort()
        {

            try
            {
                // PortName cannot change on an open port, so the port is closed first.
                if (comPort.IsOpen) comPort.Close();

                //set the properties of our SerialPort Object
                comPort.BaudRate = int.Parse(_baudRate);    //BaudRate
                comPort.DataBits = int.Parse(_dataBits);    //DataBits
                comPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), _stopBits);    //StopBits
                comPort.Parity = (Parity)Enum.Parse(typeof(Parity), _parity);    //Parity
                comPort.PortName = _portName;   //PortName
                // opens the port
                comPort.Open();

                DisplayData(MessageType.Normal, "Port to CAT opened at " + DateTime.Now + "\n");
                // Split is turned on every time the port opens. This reopens the port just opened
                // and writes 00 00 00 00 02. A bad PortName throws before this line, so no block
                // is sent then.
                Instance.SetSplitOn();

            }
            catch (Exception ex)
            {

                // Only the message is shown, and the port is returned possibly closed.
                DisplayData(MessageType.Error, ex.Message);

            }

            return comPort;

        }

        //this method allows us to pass data to our UI

        [STAThread]
        void DisplayData(MessageType type, string msg)
        {
            try
            {
                _displayWindow.Invoke(new EventHandler(delegate
                {
                    _displayWindow.SelectedText = string.Empty;
                    _displayWindow.SelectionFont = new Font(_displayWindow.SelectionFont,
                    FontStyle.Bold);
                    _displayWindow.SelectionColor = MessageColor[(int)type];
                    _displayWindow.AppendText(msg);
                    _displayWindow.ScrollToCaret();
                }));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        public RichTextBox DisplayWindow //Assigns your UI to this interface
        {
            get { return _displayWindow; }
            set { _displayWindow = value; }
        }



        /// <summary>
        /// The reply arrives later through comPort_DataReceived. Set CurrentTransmissionType to Hex
        /// to see it as bytes.
        /// </summary>
        public void ReadRx()
        {
            // the radio answers with the frequency and mode of the VFO in use
            byte[] read = { 0x00, 0x00, 0x00, 0x00, 0x03 };

            try
            {
                comPort.Write(read, 0, read.Length);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        public void ReadTx()
        {
            // under split the caller picks the TX VFO with ToggleVFO first
            ReadRx();
        }

        public void WriteRx(string rx)
        {
            // rx must hold four hex pairs at offsets 0, 3, 6 and 9, so "01 40 74 00" sends 01 40
            // 74 00 01. The separators are not checked. A short or non-hex string throws before
            // the try and reaches the caller.
            string sRX1 = rx.Substring(0, 2);
            string sRX2 = rx.Substring(3, 2);
            string sRX3 = rx.Substring(6, 2);
            string sRX4 = rx.Substring(9, 2);
            byte[] RX = { Convert.ToByte(sRX1, 16), Convert.ToByte(sRX2, 16), Convert.ToByte(sRX3, 16), Convert.ToByte(sRX4, 16), 0x01 };

            try
            {
                comPort.Write(RX, 0, RX.Length);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// Same command byte as WriteRx, so the VFO set is the active one. The caller toggles to
        /// the other VFO first and back afterwards. Write failures are ignored here.
        /// </summary>
        public void WriteTx(string tx)
        {
            string sTX1 = tx.Substring(0, 2);
            string sTX2 = tx.Substring(3, 2);
            string sTX3 = tx.Substring(6, 2);
            string sTX4 = tx.Substring(9, 2);
            byte[] TX = { Convert.ToByte(sTX1, 16), Convert.ToByte(sTX2, 16), Convert.ToByte(sTX3, 16), Convert.ToByte(sTX4, 16), 0x01 };
            try
            {
                comPort.Write(TX, 0, TX.Length);
            }
            catch
            {
            }
        }

        public void ToggleVFO()
        {
            // The port is closed and reopened before writing. Open is outside the try, so a failed
            // open throws to the caller.
            if (comPort.IsOpen)
            {
                comPort.Close();
            }
            comPort.Open();
            byte[] toggle = { 0x00, 0x00, 0x00, 0x00, 0x81 };

            try
            {
                comPort.Write(toggle, 0, toggle.Length);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        public void SetMode(string mode)
        {
            // An unknown mode string keeps 0x00 and so sends the LSB value. The mode byte goes
            // first and the command 0x07 last.
            byte sByte = 0x00;

            switch (mode)
            {
                case "AM":
                    sByte = 0x04;
                    break;
                case "FM":
                    sByte = 0x08;
                    break;
                case "LSB":
                    sByte = 0x00;
                    break;
                case "USB":
                    sByte = 0x01;
                    break;
                case "CW":
                    sByte = 0x02;
                    break;
            }

            byte[] smode = { sByte, 0x00, 0x00, 0x00, 0x07 };

            try
            {
                comPort.Write(smode, 0, smode.Length);
            }
            catch (Exception)
            {
            }

        }

        public void SetSplitOff()
        {
            try
            {
                // Unlike SetSplitOn, an open port stays open.
                if (!comPort.IsOpen)
                {
                    comPort.Open();
                }
                byte[] off = { 0x00, 0x00, 0x00, 0x00, 0x82 };
                comPort.Write(off, 0, off.Length);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// As in ToggleVFO, Open is outside the try. When called from OpenPort, that method's catch
        /// reports the failure.
        /// </summary>
        public void SetSplitOn()
        {
            if (comPort.IsOpen)
            {
                comPort.Close();
            }
            comPort.Open();
            byte[] split = { 0x00, 0x00, 0x00, 0x00, 0x02 };
            try
            {
                comPort.Write(split, 0, split.Length);
            }
            catch (Exception)
            {
            }
        }

        public void PTT_On()
        {
            // Write throws on a closed port. Here, and in PTT_Off, SetMode and the split methods,
            // the exception is swallowed, so an unsent command leaves no trace.
            byte[] on = { 0x00, 0x00, 0x00, 0x00, 0x08 };
            try
            {
                comPort.Write(on, 0, on.Length);
            }
            catch 
            {
            }

        }

        public void PTT_Off()
        {
            byte[] off = { 0x00, 0x00, 0x00, 0x00, 0x88 };
            try
            {
                comPort.Write(off, 0, off.Length);
            }
            catch 
            {
            }
        }

        public TransmissionType CurrentTransmissionType
        {
            get { return _transType; }
            set { _transType = value; }
        }

        // This code checks the current CurrentTransmissionType and calls the correct methods

        private void comPort_DataReceived(object sender,
        SerialDataReceivedEventArgs e)
        {
            switch (CurrentTransmissionType)
            {

                case TransmissionType.Text:
                    // read the incoming data as a string
                    // then pass that data to DisplayData to be shown.
                    string text = comPort.ReadExisting();
                    DisplayData(MessageType.Incoming, text + "\n");
                    break;

                case TransmissionType.Hex:

                    // Create a byte array of the correct size for the incoming data.
                    // then read the incoming data into the byte array
                    // then pass that data to DisplayData to be shown.
                    int bytes = comPort.BytesToRead;
                    byte[] buffer = new byte[bytes];
                    comPort.Read(buffer, 0, bytes);
                    DisplayData(MessageType.Incoming, ByteToHex(buffer) + "\n");
                    break;

                default:

                    string value = comPort.ReadExisting();
                    DisplayData(MessageType.Incoming, value + "\n");
                    break;



            }
        }


        //Two utility methods to convert between Hex and Byte arrays
        private byte[] HexToByte(string msg)
        {
            //remove any spaces from the string
            msg = msg.Replace(" ", "");
            //create a byte array the length of the
            //divided by 2 (Hex is 2 characters in length)
            byte[] comBuffer = new byte[msg.Length / 2];
            //loop through the length of the provided string
            for (int i = 0; i < msg.Length; i += 2)
                //convert each set of 2 characters to a byte
                //and add to the array
                comBuffer[i / 2] = Convert.ToByte(msg.Substring(i, 2), 16);
            //return the array
            return comBuffer;
        }
        /// <summary>
        /// Example: {0x01, 0x40} gives "01 40 " with a trailing space.
        /// </summary>
        private string ByteToHex(byte[] comByte)
        {
            //create a new StringBuilder object
            StringBuilder builder = new StringBuilder(comByte.Length * 3);
            //loop through each byte in the array
            foreach (byte data in comByte)
                //convert the byte to a string and add to the stringbuilder
                builder.Append(Convert.ToString(data, 16).PadLeft(2, '0').PadRight(3, ' '));
            //return the converted value
            return builder.ToString().ToUpper();
        }

    }
}
