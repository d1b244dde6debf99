/*
 * Process-wide state: the serial port wrapper, its name, error flags, month name tables indexed by
 * month minus one, and the meter's year and month as last set by Config2726.GetCnfg.
 */
using System;

namespace EC2726
{
    public static class Global
    {
        public static bool flagOpenCrc = false;
        public static string[] masMonth =  { "января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря" };
        public static string[] masMonth1 = { "январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь" };
        public static string portError;
        public static int currentYearFromCounter = 0;
        public static int currentMonthFromCounter = 0;
        public static bool flagError = false;
        public static MyComPort SPort2726 = null;
        private static string _portName = String.Empty;
        public static string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }
        /// <summary>
        /// Expands a journal year byte, read as a plain number, into text. Below 10 the tens digit
        /// comes from currentYearFromCounter, one less when the month is after the current month:
        /// in 2023 with current month 3, byte 7 with month 5 gives "2017". Byte 23 gives "2023",
        /// and 255 stays "255" as the unset marker.
        /// </summary>
        public static string MakeCorrectYear(byte inYear, byte inMonth)
        {
            int inDecade = 0;
            int msgyear = Convert.ToInt32(inYear);
            int msgmonth = Convert.ToInt32(inMonth);
            string tempS="";
            inDecade = (currentYearFromCounter % 100) / 10;
            if (msgyear < 10)
            {
                if ((msgmonth > currentMonthFromCounter)&&(inDecade != 0))
                {
                    inDecade--;
                }
                tempS = "20" + inDecade.ToString() + Convert.ToString(inYear, 10);
            }
            else
            {
                tempS = "20" + Convert.ToString(inYear, 10);
            }
            if (tempS.Equals("20255"))
            {
                tempS = "255";
            }
            return tempS;
        }
    }
}
