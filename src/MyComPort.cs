/*
 * Wraps one serial port for a WinForms app: it sends hex-string frames, reads replies, and echoes
 * both directions into a terminal form's text box. InitPort must run before the other methods,
 * because only ClearPort checks the port for null. OpenPort opens the port, and SetPortReceiveMode
 * attaches or detaches the receive handler. Incoming bytes arrive on the port's own thread and are
 * handed to the UI thread through the first open form, then shown as hex.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

namespace EC2726
{
    public class MyComPort
    {
        private SerialPort comPort;

        private delegate void SetTextDeleg(byte[] text);

        private SerialDataReceivedEventHandler evnt;
     
        /// <summary>
        /// Reads exactly the bytes buffered at this moment, so a frame that arrives in pieces is
        /// shown as several lines; BeginInvoke returns without waiting for the display.
        /// </summary>
        private void comPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Найдем форму в которой работаем
            frmMain MyForm = Application.OpenForms[0] as frmMain;
            
            // Проверим какое количество байт пришло
            int countBytes = comPort.BytesToRead;

            // Считаем все байты
            byte[] reFrame = new byte[countBytes];
            comPort.Read(reFrame, 0, countBytes);

            // Отобразим данные
            MyForm.BeginInvoke(new SetTextDeleg(si_DataReceived), new object[] { reFrame });
        }

        public void InitPort()
        {
            // Each call closes the port it had and builds a new one at 4800 baud, 8 data bits,
            // one stop bit, no parity, with no receive handler attached yet.
            if (comPort != null && comPort.IsOpen)
            {
                comPort.Close();
            }
            comPort = new SerialPort();
            // A new delegate is made for each new port, and SetPortReceiveMode adds and removes
            // this same instance.
            evnt = new SerialDataReceivedEventHandler(comPort_DataReceived);
            // Resetting to 2 matches neither 0 nor 1, so the next SetPortReceiveMode call always
            // runs.
            oldState = 2;

            // Загрузка настроек порта
            comPort.PortName = Global.PortName;
            comPort.BaudRate = 4800;
            comPort.DataBits = 8;
            comPort.StopBits = StopBits.One;
            comPort.Parity = Parity.None;

            comPort.DtrEnable = true;

            // With 10 ms timeouts, Read or Write throws TimeoutException if the port cannot
            // complete within that time.
            comPort.ReadTimeout = 10;
            comPort.WriteTimeout = 10;
        }

        public void ClearPort()
        {
            if (comPort != null && comPort.IsOpen)
            {
                // Очистим буферы обмена информацией
                comPort.DiscardOutBuffer();
                comPort.DiscardInBuffer();
            }
        }

        // Включение/выключение прерывания на прием данных от порта
        private int oldState = 2;

        /// <summary>
        /// A value of 1 attaches the handler and any other value detaches it; the state check keeps
        /// a repeated 1 from subscribing twice, which would make every chunk display twice.
        /// </summary>
        public void SetPortReceiveMode(int received)
        {
            // Не выполняем требуемый режим если мы уже находимся в нем
            if (oldState == 1 && received == 1) return;
            if (oldState == 0 && received == 0) return;

            if (received == 1)
            {
                // Включим обработчик события
                comPort.DataReceived += evnt;
            }
            else
            {
                // Выключим обработчик события
                comPort.DataReceived -= evnt;
            }

            oldState = received;
        }

        public bool OpenPort()
        {

            // An already open port is reported and yields false; Open itself may still throw, for
            // example when the port name does not exist.
            if (!comPort.IsOpen)
            {
                // Порт закрыт. Открываем.
                comPort.Open();
            }
            else
            {
                DisplayComPortData("Порт занят другим приложением.\n\n", Color.Red);
                return false;
            }

            // Сбросим буферы данных
            comPort.DiscardInBuffer();
            comPort.DiscardOutBuffer();

            DisplayComPortData("Порт успешно открыт.\n", Color.Green);
            return true;

        }

        public void WriteToPort(string msg)
        {

            if (comPort.IsOpen)
            {
                byte[] data = MultiConverting.HexToByte(msg);

                comPort.Write(data, 0, data.Length);
                DisplayComPortData("-->>  " + msg + "\n", Color.Blue);
                // At 4800 baud with 8N1 framing, each byte takes about 2.08 ms, so this pause
                // spans roughly 52 byte times.
                Thread.Sleep(110);
            }
        }

        public byte[] ReadFromPort(int countByte)
        {
            byte[] readFrame = new byte[countByte];
            
            if (comPort.IsOpen)
            {
                // Read may return fewer bytes than requested, leaving the tail zero; a closed port
                // returns all zeros.
                comPort.Read(readFrame, 0, countByte);
            }

            return readFrame;

        }

        public void ClosePort()
        {
            if (comPort.IsOpen)
            {
                comPort.Dispose();
                comPort.Close();
            }
        }

        public void DisplayComPortData(string msg, Color msgClr)
        {
            // Only the first form named frmTerminal is used; with none open, the message is
            // dropped.
            for (int i = 0; i < Application.OpenForms.Count; i++)
                if (Application.OpenForms[i].Name == "frmTerminal")
                {
                    frmTerminal MyForm = Application.OpenForms[i] as frmTerminal;
                    // Invoke blocks the calling thread until the text box has been updated.
                    MyForm.outText.Invoke(new EventHandler(delegate
                    {
                        // Clearing the selection first makes the colour apply to the text appended
                        // next.
                        MyForm.outText.SelectedText = string.Empty;
                        MyForm.outText.SelectionColor = msgClr;
                        MyForm.outText.AppendText(msg);
                        MyForm.outText.ScrollToCaret();
                    }
                    ));  
                    break;
                }
        }

        private void si_DataReceived(byte[] data)
        {
            DisplayComPortData("<<--  " + MultiConverting.ByteToHex(data) + "\n", Color.Violet);
        }
    }

}
