/*
 * Talks to the meter over Global.SPort2726 in request and reply frames written as hex strings.
 * Each read, and DoSetTimeDate, opens a session with CorrectOpen and sends its frames, reading a
 * fixed number of reply bytes per frame. It then sends the close frame, drops its two-byte answer
 * and clears the port; the three display toggles instead write open, command and close without
 * reading. Memory reads send 0x72, the address low byte, the high byte and the XOR of those three,
 * as CRC2726.MakeCRC computes it, and take the value from reply byte 3. After a failed open, reads
 * return zeros or arrays of an error text rather than throwing, and each call expects sole use of
 * the port from its open to its close.
 */
using System;
using System.Windows.Forms;

namespace EC2726
{
    public static class Protocol_EC2726
    {
        /// <summary>
        /// Fixed frames, each ending in the XOR of its earlier bytes: GetDate is 74 01, and 74 ^ 01
        /// = 75. The 0x72 frames address 0x0000 to 0x0003, 0x0075 and 0x0076, low byte first.
        /// </summary>
        private static class Command
        {
            public static string openEC2726;
            public static string closeEC2726;
            public static string tmrMetkaON;
            public static string tmrMetkaOFF;
            public static string secShowON;
            public static string secShowOFF;
            public static string indTestON;
            public static string indTestOFF;
            public static string GetDate;
            public static string GetTime;
            public static string GetIDFirst;
            public static string GetIDSecond;
            public static string GetIDFird;
            public static string GetFlashID;
            public static string GetConfigID1;
            public static string GetConfigID2;
            public static string GetTimeCorrection;
        };
        
        /// <summary>
        /// A static constructor runs before any member of the class is used, so the frames are set
        /// before the first write.
        /// </summary>
        static Protocol_EC2726()
        {
            Command.openEC2726 = "5553742E20446F6C3B";
            // After the close frame, callers read two reply bytes and drop them before clearing
            // the port.
            Command.closeEC2726 = "7373";
            Command.tmrMetkaON = "5A0258";
            // All three OFF frames are the same 5A 00 5A, so turning off any one display option
            // sends one shared frame.
            Command.tmrMetkaOFF = "5A005A";
            Command.secShowON = "5A045E";
            Command.secShowOFF = "5A005A";
            Command.indTestON = "5A015B";
            Command.indTestOFF = "5A005A";
            // Each is answered with seven bytes, read by DoGetTimeDate.
            Command.GetDate = "740175";
            Command.GetTime = "740074";
            Command.GetIDFirst = "72000072";
            Command.GetIDSecond = "72010073";
            Command.GetIDFird = "72020070";
            Command.GetTimeCorrection = "72030071";
            Command.GetConfigID1 = "72750007";
            Command.GetConfigID2 = "72760004";
            Command.GetFlashID = "7676";
        }
        //1.Проведения пробного теста индикаторов
        public static void DoStartTest(bool type)
        {
            // Only this toggle checks for a missing port, and then it does nothing. It writes
            // open, command and close without reading any reply; the ClearPort calls before and
            // after discard what the meter sends.
            if (Global.SPort2726 != null)
            {
                Global.SPort2726.ClearPort();
                Global.SPort2726.WriteToPort(Command.openEC2726);
                if (type)
                {
                    Global.SPort2726.WriteToPort(Command.indTestON);
                }
                else
                {
                    Global.SPort2726.WriteToPort(Command.indTestOFF);
                }
                Global.SPort2726.WriteToPort(Command.closeEC2726);
                Global.SPort2726.ClearPort();
            }
        }
        //2.Добавить/убрать индикацию секунд в отображении времени
        public static void DoShowSec(bool type)
        {
            // Same write-only sequence as DoStartTest, but it expects Global.SPort2726 to be set.
            Global.SPort2726.ClearPort();
            Global.SPort2726.WriteToPort(Command.openEC2726);
            if (type)
            {
                Global.SPort2726.WriteToPort(Command.secShowON);
            }
            else
            {
                Global.SPort2726.WriteToPort(Command.secShowOFF);
            }
            Global.SPort2726.WriteToPort(Command.closeEC2726);
            Global.SPort2726.ClearPort();
        }
        //3.Включение/отключение индикатора тайм-метки
        public static void DoTimerMetka(bool type)
        {
            // Follows DoShowSec with the time-mark frames: true sends 5A 02 58, false sends the
            // shared off frame.
            Global.SPort2726.ClearPort();
            Global.SPort2726.WriteToPort(Command.openEC2726);
            if (type)
            {
                Global.SPort2726.WriteToPort(Command.tmrMetkaON);
            }
            else
            {
                Global.SPort2726.WriteToPort(Command.tmrMetkaOFF);
            }
            Global.SPort2726.WriteToPort(Command.closeEC2726);
            Global.SPort2726.ClearPort();
        }
        /// <summary>
        /// Tries up to three times. Success is a two-byte answer of 0x55 0x55, which leaves the
        /// session open for the caller to close. A wrong answer is followed by the close frame, its
        /// two-byte answer and a port clear before the next try, so a false result leaves no
        /// session open. Indexing the reply needs ReadFromPort to return at least two bytes.
        /// </summary>
        public static bool CorrectOpen()
        {
            byte[] corrData = new byte[2];
            for (int i = 0; i < 3; i++)
            {
                Global.SPort2726.ClearPort();
                Global.SPort2726.WriteToPort(Command.openEC2726);//Открытие соединения
                // The port was cleared just before the open frame, so these two bytes are read as
                // the open answer.
                corrData = Global.SPort2726.ReadFromPort(2);
                if (corrData[0] == 0x55 && corrData[1] == 0x55)
                {
                    return true;
                }
                else
                {
                    Global.SPort2726.WriteToPort(Command.closeEC2726);//Закрытие соединения
                    Global.SPort2726.ReadFromPort(2);
                    Global.SPort2726.ClearPort();    
                    continue;
                }
            }
            return false;
        }
        //4.Чтение текущего времени и даты счетчика
        public static byte[] DoGetTimeDate()
        {  
            // Returns 14 bytes, the seven-byte date reply followed by the seven-byte time reply; a
            // failed open returns 14 zeros. Config2726.GetCnfg reads the fields at 2..4 and 9..11.
            byte[] dataComm = new byte[14];

            byte[] timeData = new byte[7]; byte[] dateData = new byte[7];
            bool isOpen = CorrectOpen();
            if(isOpen == false)
            {
                byte[] buff = new byte[14];
                return buff;
            }
            Global.SPort2726.WriteToPort(Command.GetDate);
            dateData = Global.SPort2726.ReadFromPort(7);
            Global.SPort2726.WriteToPort(Command.GetTime);
            timeData = Global.SPort2726.ReadFromPort(7);
            Global.SPort2726.WriteToPort(Command.closeEC2726);       //Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();
            // Concatenates the two replies, so index 7 takes time byte 0.
            for (int i = 0; i < 14; i++)
            {
                if (i < 7)
                {
                    dataComm[i] = dateData[i];
                }
                else
                {
                    dataComm[i] = timeData[i - 7];
                }
            }
            return dataComm;
        }
        /// <summary>
        /// Both arguments are complete hex frames built by the caller, with the date sent first;
        /// each seven-byte answer is read and dropped. A failed open returns without writing, and
        /// either way the caller gets no result.
        /// </summary>
        public static void DoSetTimeDate(string newTime2726, string newDate2726)
        {
            bool isOpen = CorrectOpen();
            if (isOpen == false)
            {
                return;
            }
            Global.SPort2726.WriteToPort(newDate2726);
            Global.SPort2726.ReadFromPort(7);
            Global.SPort2726.WriteToPort(newTime2726);
            Global.SPort2726.ReadFromPort(7);                   
            Global.SPort2726.WriteToPort(Command.closeEC2726);       //Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();
        }
        /// <summary>
        /// Reads addresses 0, 1 and 2 in one session; a failed open returns 0.
        /// </summary>
        public static int DoGetID()
        {
            byte[] firstIDData = new byte[5]; 
            byte[] secondIDData = new byte[5]; 
            byte[] thirdIDData = new byte[5];
            bool isOpen = CorrectOpen();
            if (isOpen == false)
            {
                return 0;
            }
            Global.SPort2726.WriteToPort(Command.GetIDFirst);
            firstIDData = Global.SPort2726.ReadFromPort(5);

            Global.SPort2726.WriteToPort(Command.GetIDSecond);
            secondIDData = Global.SPort2726.ReadFromPort(5);

            Global.SPort2726.WriteToPort(Command.GetIDFird);
            thirdIDData = Global.SPort2726.ReadFromPort(5);

            Global.SPort2726.WriteToPort(Command.closeEC2726);       //Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();

            // The fourth byte of each of the three replies is one ID byte, the third reply being
            // the most significant. Each is printed as two hex digits: 0x12, 0x05, 0x34 give
            // "340512".
            string tempString = string.Format("{2:x2}{1:x2}{0:x2}", firstIDData[3], secondIDData[3], thirdIDData[3]);
            // Parsing the six hex digits yields third << 16 | second << 8 | first, at most
            // 0xFFFFFF, so it fits an int: "340512" gives 3409170.
            int tempInt = Convert.ToInt32(tempString, 16);
            return tempInt;
        }
        /// <summary>
        /// Reads address 3 and decodes reply byte 3 as a signed value. With bit 0x20 set the low
        /// five bits are the positive result, so 0x25 gives 5; with it clear the byte is negated,
        /// so 0x05 gives -5. A failed open also returns 0.
        /// </summary>
        public static int DoGetTimeCorrect()
        {
            byte[] timeCorrectData = new byte[5];
            bool isOpen = CorrectOpen();
            if (isOpen == false)
            {
                return 0;
            }
            Global.SPort2726.WriteToPort(Command.GetTimeCorrection);
            timeCorrectData = Global.SPort2726.ReadFromPort(5);
            Global.SPort2726.WriteToPort(Command.closeEC2726);       //Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();

            int tempInt = timeCorrectData[3];
            if ((tempInt & 0x20) != 0)
            {
                tempInt = tempInt & 0x1f;
            }
            else
            {
                tempInt = tempInt * -1;
            }
            return tempInt;            
        }
        /// <summary>
        /// Byte 1 of the four-byte reply is printed as hex and parsed as decimal, so its two hex
        /// digits read as a decimal number: 0x12 gives 12. A failed open returns 0.
        /// </summary>
        public static int DoGetFlashID()
        {
            byte[] FlashIDData = new byte[4];
            bool isOpen = CorrectOpen();
            if (isOpen == false)
            {
                return 0;
            }
            Global.SPort2726.WriteToPort(Command.GetFlashID);
            FlashIDData = Global.SPort2726.ReadFromPort(4);
            Global.SPort2726.WriteToPort(Command.closeEC2726);       //Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();

            string tempString = string.Format("{0:x}", FlashIDData[1]);
            int tempInt = Convert.ToInt32(tempString, 10);            
            return tempInt;
        }
        /// <summary>
        /// Combines address 0x0075 as the low byte and 0x0076 as the high byte: replies 0x34 and
        /// 0x12 give 0x1234, which is 4660. A failed open returns 0.
        /// </summary>
        public static int DoGetConfigID()
        {
            byte[] ConfigIDData1 = new byte[5];
            byte[] ConfigIDData2 = new byte[5];
            int resConfId = 0;
            bool isOpen = CorrectOpen();
            if (isOpen == false)
            {
                return 0;
            }
            Global.SPort2726.WriteToPort(Command.GetConfigID1);
            ConfigIDData1 = Global.SPort2726.ReadFromPort(5);
            Global.SPort2726.WriteToPort(Command.GetConfigID2);
            ConfigIDData2 = Global.SPort2726.ReadFromPort(5);
            Global.SPort2726.WriteToPort(Command.closeEC2726);       //Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();

            UInt16 Id1 = Convert.ToUInt16(ConfigIDData1[3]);
            UInt16 Id2 = Convert.ToUInt16(ConfigIDData2[3]);
            resConfId = (Id2 << 8) | Id1;            
            return resConfId;
        }
        /// <summary>
        /// Walks 32 display slots at the even addresses 0x20 to 0x5E with high byte 0x00, the first
        /// frame being 72 20 00 52. It maps reply byte 3 to a label through the switch, and any
        /// code not listed gives the dash text. A failed open returns 32 copies of the error text.
        /// </summary>
        public static string[] DoGetStateLCD()
        {
            byte[][] receivedLCD = new byte[32][];
            string[] stateLCD = new string[32];
            bool isOpen = CorrectOpen();
            if(isOpen == false)
            {
                for (int i = 0; i < 32; i++)
                {
                    stateLCD[i] = "Некорректные данные. Проверьте линию связи!";
                }
                return stateLCD;
            }
            // tempCommand is reused for all 32 frames; only the address and the check byte change.
            byte[] tempCommand = new byte[4];
            byte numLCD = 32;
            for (int i = 0; i < 32; i++)
            {
                tempCommand[0] = 0x72;
                tempCommand[1] = numLCD;
                tempCommand[2] = 0x00;
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedLCD[i] = Global.SPort2726.ReadFromPort(5);
                numLCD = (byte)(numLCD + 2);
                // Reply byte 3 holds the item code, so the reply must have at least four bytes.
                switch (receivedLCD[i][3])
                {
                    case 0x09:
                        stateLCD[i] = "Время";
                        break;
                    case 0x0A:
                        stateLCD[i] = "Дата";
                        break;
                    case 0x0B:
                        stateLCD[i] = "Мощность";
                        break;
                    case 0x0C:
                        stateLCD[i] = "Дата последнего месяца";
                        break;
                    case 0x01:
                        stateLCD[i] = "Энергия нарастающим итогом";
                        break;
                    case 0x0D:
                        stateLCD[i] = "Мес. энергия нарастающим итогом";
                        break;
                    case 0x02:
                        stateLCD[i] = "Накопление энергии по тарифу 1";
                        break;
                    case 0x03:
                        stateLCD[i] = "Накопление энергии по тарифу 2";
                        break;
                    case 0x04:
                        stateLCD[i] = "Накопление энергии по тарифу 3";
                        break;
                    case 0x05:
                        stateLCD[i] = "Накопление энергии по тарифу 4";
                        break;
                    case 0x0E:
                        stateLCD[i] = "Мес. накопление энергии тариф 1";
                        break;
                    case 0x0F:
                        stateLCD[i] = "Мес. накопление энергии тариф 2";
                        break;
                    case 0x10:
                        stateLCD[i] = "Мес. накопление энергии тариф 3";
                        break;
                    case 0x11:
                        stateLCD[i] = "Мес. накопление энергии тариф 4";
                        break;
                    default:
                        stateLCD[i] = "----------";
                        break;
                }
            }
            Global.SPort2726.WriteToPort(Command.closeEC2726);//Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();
            return stateLCD;
        }
        /// <summary>
        /// Same walk as DoGetStateLCD, but from the odd addresses 0x21 to 0x5F, the byte beside
        /// each slot. Each byte is returned as plain decimal text, so 0x0A gives "10".
        /// </summary>
        public static string[] DoGetTimeLCD()
        {
            byte[][] receivedLCD = new byte[32][];
            string[] timeLCD = new string[32];
            bool isOpen = CorrectOpen();
            if (isOpen == false)
            {
                for (int i = 0; i < 32; i++)
                {
                    timeLCD[i] = "Некорректные данные. Проверьте линию связи!";
                }
                return timeLCD;
            }
            byte[] tempCommand = new byte[4];
            byte numLCD = 33;
            for (int i = 0; i < 32; i++)
            {
                tempCommand[0] = 0x72;
                tempCommand[1] = numLCD;
                tempCommand[2] = 0x00;
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));

                receivedLCD[i] = Global.SPort2726.ReadFromPort(5);
                numLCD = (byte)(numLCD + 2);
                timeLCD[i] = Convert.ToString((receivedLCD[i][3]), 10);
            }
            Global.SPort2726.WriteToPort(Command.closeEC2726);//Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();
            return timeLCD;
        }
        /// <summary>
        /// Eight journal records start at 0xA0, eight bytes apart: second, minute, hour, day, month,
        /// year, then two skipped bytes. The high address byte is always 0x04.
        /// </summary>
        public static string[] DoGetJObrashenia()
        {
            // Each record takes six single-byte reads. Only tempCommand[1] and tempCommand[3]
            // change between the six frames of a record. A failed open returns eight error texts.
            byte[] receivedBytes = new byte[5];
            byte[] tempCommand = new byte[4];
            string[] ConnectJournal = new string[8];
            bool isOpen = CorrectOpen();
            if (isOpen == false)
            {
                for (int i = 0; i < 8; i++)
                {
                    ConnectJournal[i] = "Некорректные данные. Проверьте линию связи!";
                }
                return ConnectJournal;
            }
            byte currentIndexJournal = 0xa0;
            for (int i = 0; i < 8; i++)
            {
                string sSecBegin, sMinBegin, sHourBegin, sDayBegin, sMonthBegin, sYearBegin;
                tempCommand[0] = 0x72;
                tempCommand[1] = currentIndexJournal;
                tempCommand[2] = 0x04;
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                // Journal bytes are taken as plain binary values, so 0x17 gives "23", unlike the
                // clock in Config2726.GetCnfg, which reads hex digits.
                sSecBegin = Convert.ToString((receivedBytes[3]), 10);
                tempCommand[1] = currentIndexJournal = (byte)(currentIndexJournal + 1);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                sMinBegin = Convert.ToString((receivedBytes[3]), 10);
                tempCommand[1] = currentIndexJournal = (byte)(currentIndexJournal + 1);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                sHourBegin = Convert.ToString((receivedBytes[3]), 10);
                tempCommand[1] = currentIndexJournal = (byte)(currentIndexJournal + 1);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                sDayBegin = Convert.ToString((receivedBytes[3]), 10);
                tempCommand[1] = currentIndexJournal = (byte)(currentIndexJournal + 1);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                // The month byte is kept because Global.MakeCorrectYear needs it to choose the
                // decade for a one-digit year.
                byte monthByte = receivedBytes[3];
                sMonthBegin = Convert.ToString((receivedBytes[3]), 10);
                tempCommand[1] = currentIndexJournal = (byte)(currentIndexJournal + 1);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                sYearBegin = Global.MakeCorrectYear(receivedBytes[3], monthByte);
                // From the year address, adding 3 skips the two unused bytes and lands on the next
                // record: 0xA5 becomes 0xA8. After eight records the index reaches 0xE0, still a
                // valid byte.
                currentIndexJournal = Convert.ToByte(currentIndexJournal + 3);
                // A month of 0 or 255 marks an unwritten record, shown as a blank as in DoGetJOnOff.
                if ((int.Parse(sMonthBegin) != 0) && (int.Parse(sMonthBegin) != 255))
                {
                    DateTime dtt = new DateTime(
                            int.Parse(sYearBegin),
                            int.Parse(sMonthBegin),
                            int.Parse(sDayBegin),
                            int.Parse(sHourBegin),
                            int.Parse(sMinBegin),
                            int.Parse(sSecBegin)
                        );
                    // ToLongTimeString and ToLongDateString follow the current culture, so the
                    // text changes with the machine's regional settings.
                    ConnectJournal[i] = dtt.ToLongTimeString() + "     " + dtt.ToLongDateString();
                }
                else
                {
                    ConnectJournal[i] = " ";
                }
            }
            Global.SPort2726.WriteToPort(Command.closeEC2726);//Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();
            return ConnectJournal;
        }
        /// <summary>
        /// Five totals, index 0 to 4. Reply bytes 2..5 form a little-endian value printed byte by
        /// byte as two hex digits, most significant first.
        /// </summary>
        public static string[] DoGetTotalEnerg()
        {
            // Sends a three-byte frame per index, made of 0x66, the index and their XOR (e.g. 66
            // 02 64), and reads seven bytes back. A failed open returns five error texts.
            byte[] receivedBytes = new byte[7];
            byte[] tempCommand = new byte[3];
            string[] totalenerg = new string[5];
            bool isOpen = CorrectOpen();
            if(isOpen == false)
            {
                for (int i = 0; i < 5; i++)
                {
                    totalenerg[i] = "Некорректные данные. Проверьте линию связи!";
                }
                return totalenerg;
            }
            tempCommand[0] = 0x66;
            for (int i = 0; i < 5; i++)
            {
                tempCommand[1] = Convert.ToByte(i);
                tempCommand[2] = (byte)(tempCommand[0] ^ tempCommand[1]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(7);
                // Reply bytes 10 27 00 00 at 2..5 give "00002710"; the value stays hex text and is
                // not converted to a number.
                totalenerg[i] = string.Format("{0:x2}{1:x2}{2:x2}{3:x2}",
                                                receivedBytes[5],
                                                receivedBytes[4],
                                                receivedBytes[3],
                                                receivedBytes[2]);
            }
            Global.SPort2726.WriteToPort(Command.closeEC2726);//Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();
            return totalenerg;
        }
        /// <summary>
        /// Reads eight records from the chosen area in the layout of DoGetJObrashenia. A month of 0
        /// or 255 gives a single space, and a failed open gives eight error texts.
        /// </summary>
        public static string[] DoGetJOnOff(bool isOn)
        {
            byte[] receivedBytes = new byte[5];
            byte[] tempCommand = new byte[4];
            string[] OnOffJournal = new string[8];
            bool isOpen = CorrectOpen();
            if (isOpen == false)
            {
                for (int i = 0; i < 8; i++)
                {
                    OnOffJournal[i] = "Некорректные данные. Проверьте линию связи!";
                }
                return OnOffJournal;
            }
            byte currentIndexJournal;
            // Power-on and power-off records use separate areas, 0x60 and 0x20, both with high
            // byte 0x04 and the same eight-byte layout as the access journal.
            if (isOn == true)
            {
                currentIndexJournal = 0x60;
            }
            else 
            {
                currentIndexJournal = 0x20;
            }
            // The command byte and the high byte are set once outside the loop; each frame changes
            // only the address and the check byte.
            tempCommand[0] = 0x72;
            tempCommand[2] = 0x04;
            for (int i = 0; i < 8; i++)
            {
                tempCommand[1] = currentIndexJournal;
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                string sSecEnd = Convert.ToString((receivedBytes[3]), 10);
                tempCommand[1] = currentIndexJournal = (byte)(currentIndexJournal + 1);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                string sMinEnd = Convert.ToString((receivedBytes[3]), 10);
                tempCommand[1] = currentIndexJournal = (byte)(currentIndexJournal + 1);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                string sHourEnd = Convert.ToString((receivedBytes[3]), 10);
                tempCommand[1] = currentIndexJournal = (byte)(currentIndexJournal + 1);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                string sDayEnd = Convert.ToString((receivedBytes[3]), 10);
                tempCommand[1] = currentIndexJournal = (byte)(currentIndexJournal + 1);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                byte monthByte = receivedBytes[3];
                string sMonthEnd = Convert.ToString((receivedBytes[3]), 10);
                tempCommand[1] = currentIndexJournal = (byte)(currentIndexJournal + 1);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                string sYearEnd = Global.MakeCorrectYear(receivedBytes[3], monthByte);
                // Skips the two unused bytes to reach the next record. Eight records take 64
                // addresses, so the power-on area runs from 0x60 to 0x9F and the power-off area
                // from 0x20 to 0x5F.
                currentIndexJournal = Convert.ToByte(currentIndexJournal + 3);
                if ((int.Parse(sMonthEnd) != 0) && (int.Parse(sMonthEnd) != 255))
                {
                    DateTime dt = new DateTime(
                            int.Parse(sYearEnd),
                            int.Parse(sMonthEnd),
                            int.Parse(sDayEnd),
                            int.Parse(sHourEnd),
                            int.Parse(sMinEnd),
                            int.Parse(sSecEnd)
                        );
                    OnOffJournal[i] = dt.ToLongTimeString() + "     " + dt.ToLongDateString();
                }
                else
                {
                    OnOffJournal[i] = " ";
                }                
            }
            Global.SPort2726.WriteToPort(Command.closeEC2726);//Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();
            return OnOffJournal;
        }
        /// <summary>
        /// Reads 32 day and month pairs from 0x03E0 up to 0x041F, two addresses each. The address
        /// is split into low and high bytes, so the first frame is 72 E0 03 91, and the high byte
        /// becomes 04 from 0x0400 on. A failed open returns 32 error texts.
        /// </summary>
        public static string[] GetHoliday()
        {
            byte[] receivedBytes = new byte[5];
            byte[] tempCommand = new byte[4];
            string[] holiday = new string[32];
            bool isOpen = CorrectOpen();
            if (isOpen == false)
            {
                for (int i = 0; i < 32; i++)
                {
                    holiday[i] = "Некорректные данные. Проверьте линию связи!";
                }
                return holiday;
            }
            tempCommand[0] = 0x72;
            int currentPosition = 0x03E0;
            for (int i = 0; i < 32; i++)
            {
                tempCommand[1] = Convert.ToByte(currentPosition & 0x00FF);
                tempCommand[2] = Convert.ToByte((currentPosition & 0xFF00) >> 8);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                string sDayHoliday = Convert.ToString((receivedBytes[3]), 10);
                currentPosition = currentPosition + 1;
                tempCommand[1] = Convert.ToByte(currentPosition & 0x00FF);
                tempCommand[2] = Convert.ToByte((currentPosition & 0xFF00) >> 8);
                tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                receivedBytes = Global.SPort2726.ReadFromPort(5);
                string sMonthHoliday = Convert.ToString((receivedBytes[3]), 10);
                currentPosition = currentPosition + 1;
                // Day 255, month 255 or month 0 marks an empty entry. Otherwise the month indexes
                // masMonth from 1, so day 8 with month 3 gives "8" followed by masMonth[2].
                if (sDayHoliday.Equals("255")||sMonthHoliday.Equals("255")||sMonthHoliday.Equals("0"))
                {
                    holiday[i] = "----------";
                }
                else
                {
                    holiday[i] = sDayHoliday + " " + Global.masMonth[Convert.ToInt32(sMonthHoliday)-1];
                }                
            }
            Global.SPort2726.WriteToPort(Command.closeEC2726);//Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();
            return holiday;
        }        
        /// <summary>
        /// Reads 16 months, each made of five blocks of eight addresses starting at 0x0580. In each
        /// block, bytes 0..3 are a little-endian count in thousandths, byte 4 the month and byte 5
        /// the year, then two bytes are skipped. Block 0 is the sum and blocks 1..4 the tariffs,
        /// and the month and year shown are those of the last block. Progress starts at 81 and
        /// rises by one per month to 97.
        /// </summary>
        public static string[] GetEnergyLastMonths(System.ComponentModel.BackgroundWorker worker)
        {
            int progress = 81;
            worker.ReportProgress(progress);
            byte[] receivedBytes = new byte[5]; 
            byte[] tempCommand = new byte[4];
            string[] TariffEnergy = new string[5];
            string[] EnergyLastMonth = new string[16];
            string sMonth = "255";
            string sYear = "255";
            bool isOpen = CorrectOpen();
            if (isOpen == false)
            {
                for (int i = 0; i < 16; i++)
                {
                    EnergyLastMonth[i] = "Некорректные данные. Проверьте линию связи!";
                }
                return EnergyLastMonth;
            }
            tempCommand[0] = 0x72;
            int currentPosition = 0x0580;
            byte[] receivedMonthData = new byte[6];
            // tries counts consecutive bad replies and is reset by each good one, so the limit is
            // three in a row, not three per month.
            int tries = 0;
            for (int i = 0; i < 16; i++)
            {
                progress = progress + 1;
                worker.ReportProgress(progress);
                for (int j = 0; j < 5; j++)
                {
                    for (int k = 0; k < 6;k++)
                    {
                        tempCommand[1] = Convert.ToByte(currentPosition & 0x00FF);
                        tempCommand[2] = Convert.ToByte((currentPosition & 0xFF00) >> 8);
                        tempCommand[3] = (byte)(tempCommand[0] ^ tempCommand[1] ^ tempCommand[2]);
                        Global.SPort2726.WriteToPort(MultiConverting.ByteToHex(tempCommand));
                        receivedBytes = Global.SPort2726.ReadFromPort(5);
                        // A reply not echoing 0x72 is asked again for the same address, three
                        // tries in all as in CorrectOpen; then the read ends as a link error.
                        if (receivedBytes[0] != 0x72)
                        { 
                            if (++tries == 3)
                            {
                                // The TimeoutException is not caught in this method and reaches
                                // its caller.
                                throw new TimeoutException();
                            }
                            k--; 
                            continue;  
                        }
                        tries = 0;
                        receivedMonthData[k] = receivedBytes[3];
                        currentPosition = currentPosition + 1;
                    }
                    sMonth = Convert.ToString(receivedMonthData[4], 10);
                    sYear = Global.MakeCorrectYear(receivedMonthData[5], receivedMonthData[4]);
                    // Bytes 40 E2 01 00 give 0x0001E240, which is 123456, shown as 123.456 with
                    // the current culture's decimal separator.
                    int tempEnerg = Convert.ToInt32(receivedMonthData[3]) << 24 |
                                    Convert.ToInt32(receivedMonthData[2]) << 16 | 
                                    Convert.ToInt32(receivedMonthData[1]) << 8 | 
                                    Convert.ToInt32(receivedMonthData[0]);
                    TariffEnergy[j] = ((float)tempEnerg / 1000).ToString();
                    // Skips the two unused bytes so that each block spans eight addresses; the 16
                    // months end at 0x0800.
                    currentPosition = currentPosition+2;
                }
                // This check uses the month and year left over from the last block, j = 4.
                if (sYear.Equals("255") || sMonth.Equals("255") || sMonth.Equals("0"))
                {
                    EnergyLastMonth[i] = "----------";
                }
                else
                {
                    // The catch turns any failure in building the text, such as a month above 12
                    // indexing past masMonth1, into asterisks.
                    try
                    {
                        EnergyLastMonth[i] = Global.masMonth1[Convert.ToInt32(sMonth) - 1] + " " + sYear +
                                             "\n Сумма: " + TariffEnergy[0] +
                                             "\n Тариф 1: " + TariffEnergy[1] +
                                             "\n Тариф 2: " + TariffEnergy[2] +
                                             "\n Тариф 3: " + TariffEnergy[3] +
                                             "\n Тариф 4: " + TariffEnergy[4];
                    }
                    catch
                    {
                        EnergyLastMonth[i] = "**********";
                    }
                }                
            }
            Global.SPort2726.WriteToPort(Command.closeEC2726);//Закрытие соединения
            Global.SPort2726.ReadFromPort(2);
            Global.SPort2726.ClearPort();
            return EnergyLastMonth;
        }
    }
}
