/*
 * Holds one snapshot of a meter's identity, settings and logs, filled by GetCnfg through a fixed
 * run of Protocol_EC2726 reads, each opening and closing its own session on the shared port.
 * GetCnfg decodes the clock first and stores its year and month in Global. Global.MakeCorrectYear
 * later uses them to expand one-byte years in the journals and the monthly energy, so that read
 * must stay first. The basic items are always read. The display, holiday, journal and monthly data
 * are read only when state is 1; otherwise those fields keep whatever they held before.
 */
using System;

namespace EC2726
{
    class Config2726
    {
        private int id;
        private int tc;
        private int flashID;
        private int cfgID;
        private DateTime dt;

        public String[] stateLCD;
        public String[] timeLCD;
        public String[] jConnect;
        public String[] jOn;
        public String[] jOff;
        public String[] totalEnergy;
        public String[] holidays;
        public String[] energyLastMonth;



        /// <summary>
        /// Only stateLCD gets an array here, of 32 nulls; the other arrays stay null until GetCnfg
        /// fills them.
        /// </summary>
        public Config2726()
        {
            Id = 0;
            Tc = 0;
            FlashID = 0;
            CfgID = 0;
            Dt = DateTime.Now;
            stateLCD = new String[32];
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public int Tc
        {
            get { return tc; }
            set { tc = value; }
        }

        public int CfgID
        {
            get { return cfgID; }
            set { cfgID = value; }
        }

        public int FlashID
        {
            get { return flashID; }
            set { flashID = value; }
        }

        public DateTime Dt
        {
            get { return dt; }
            set { dt = value; }
        }
        /// <summary>
        /// Needs Global.SPort2726 set and a worker whose WorkerReportsProgress is true, since
        /// ReportProgress throws otherwise. Progress climbs to 80 with state 1, and
        /// GetEnergyLastMonths continues from 81.
        /// </summary>
        public void GetCnfg(System.ComponentModel.BackgroundWorker worker, int state)
        {
            byte[] tempDt = Protocol_EC2726.DoGetTimeDate();
            string year;
            // tempDt holds the date reply at 0..6 and the time reply at 7..13. Each field byte is
            // printed in hex and read as decimal digits, so year byte 0x23 gives "2023" and 0x07
            // gives "2007".
            int yearByte = Convert.ToInt32(tempDt[4]);
            // An unset year of 255 becomes year 0; the clock is then given as DateTime.MinValue
            // and the rest is read as usual.
            if (yearByte == 255)
            {
                year = "0";
            }
            else if (yearByte <= 9)
            {
                year = "200" + Convert.ToString(tempDt[4], 16);
            }
            else
            {
                year = "20" + Convert.ToString(tempDt[4], 16);
            }
            
            Global.currentYearFromCounter = Convert.ToInt32(year);
            // Day, month and year sit at date bytes 2..4, and seconds, minutes and hours at time
            // bytes 2..4, which are 9..11 here.
            string day = Convert.ToString(tempDt[2], 16);
            string month = Convert.ToString(tempDt[3], 16);
            string second = Convert.ToString(tempDt[9], 16);
            string min = Convert.ToString(tempDt[10], 16);
            string hour = Convert.ToString(tempDt[11], 16);
            if (yearByte != 255)
            {
                // The month is stored only when the year is set, so an unset clock leaves the
                // previous value in Global.
                Global.currentMonthFromCounter = Convert.ToInt32(month);
                Dt = new DateTime(int.Parse(year),int.Parse(month),int.Parse(day),int.Parse(hour),int.Parse(min),int.Parse(second));
            }
            else
            {
                Dt = DateTime.MinValue;
            }
            Id = Protocol_EC2726.DoGetID();
            worker.ReportProgress(12);
            Tc = Protocol_EC2726.DoGetTimeCorrect();
            worker.ReportProgress(24);
            FlashID = Protocol_EC2726.DoGetFlashID();
            worker.ReportProgress(39);
            CfgID = Protocol_EC2726.DoGetConfigID();
            worker.ReportProgress(50);
            totalEnergy = Protocol_EC2726.DoGetTotalEnerg();
            if (state == 1)
            {
                worker.ReportProgress(55);
                holidays = Protocol_EC2726.GetHoliday();
                worker.ReportProgress(62);
                timeLCD = Protocol_EC2726.DoGetTimeLCD();
                worker.ReportProgress(65);
                stateLCD = Protocol_EC2726.DoGetStateLCD();
                worker.ReportProgress(67);
                jConnect = Protocol_EC2726.DoGetJObrashenia();
                worker.ReportProgress(70);
                jOn = Protocol_EC2726.DoGetJOnOff(true);
                worker.ReportProgress(76);
                jOff = Protocol_EC2726.DoGetJOnOff(false);
                worker.ReportProgress(80);
                energyLastMonth = Protocol_EC2726.GetEnergyLastMonths(worker);
            }
            else
            {
                worker.ReportProgress(75);              
            }            
        }
    }
}
