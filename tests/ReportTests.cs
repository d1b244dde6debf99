/*
 * Runs whole reads against the Meter2726 held by a Line, with the program connecting to
 * line.ProgramEnd: memory, totals and clock are set first, then a report button is pressed and its
 * text checked. A garbled and a silent meter cover link errors.
 */
using System;
using System.Windows.Forms;
using EC2726.Stubs;
using Xunit;

namespace EC2726.Tests
{
    public class ReportTests
    {
        static void Put(Line line, int address, params byte[] bytes)
        {
            // Writes straight into the meter's memory before the program reads it.
            bytes.CopyTo(line.Meter.Memory, address);
        }

        static string Read(Line line, string button)
        {
            string text = null;
            Ui.Run(() =>
            {
                frmMain main = Ui.ShowMain();
                Ui.Connect(main, line.ProgramEnd);
                text = Ui.Report(main, button);
                // An empty status label means the read ended without a link error.
                Assert.Equal("", main.lblStatus.Text);
            });
            return text;
        }

        static string Kwh(uint wh)
        {
            // Converts Wh to kWh text in the current culture: 66051 gives 66.051 where the
            // separator is a point.
            return ((float)(int)wh / 1000f).ToString();
        }

        [Fact]
        public void FullReportShowsTheMetersState()
        {
            using (Line line = new Line())
            {
                line.Meter.Clock = new DateTime(2026, 12, 13, 10, 0, 0);
                // The serial number comes from the first three bytes, low first, so 34 05 12 gives
                // 0x120534; byte 3 is the timer correction byte.
                Put(line, 0x0000, 0x34, 0x05, 0x12, 0x25);
                line.Meter.Totals[0] = 0x00010203;
                Put(line, 0x0020, 0x09, 10);
                Put(line, 0x03E0, 8, 3);
                // The access record reads second, minute, hour, day, month, year as plain numbers:
                // 09:15:30 on 13 Dec 2026.
                Put(line, 0x04A0, 30, 15, 9, 13, 12, 26);
                // November 2026: the sum, then tariffs 1 to 4.
                for (int block = 0; block < 5; block++)
                    Put(line, 0x0580 + 8 * block, (byte)(150 - 30 * block), 0x49, 0x02, 0x00, 11, 26);

                string text = Read(line, "GetData");

                Assert.Contains("Заводской номер: " + 0x120534 + "\n", text);
                Assert.Contains("Нар. итогом: " + Kwh(0x00010203) + "\n", text);
                // Each 8-byte month block holds a little-endian total, then month 11 and year 26:
                // block 0 with 150 gives 0x00024996, and block 1 with 120 gives 0x00024978.
                Assert.Contains("1: ноябрь 2026\n Сумма: " + Kwh(0x00024996) + "\n Тариф 1: " + Kwh(0x00024978) + "\n", text);
                string access = text.Substring(text.IndexOf("Журнал обращений к счетчику"));
                DateTime record = new DateTime(2026, 12, 13, 9, 15, 30);
                // The second record is unwritten 0xFF memory and shows as empty.
                Assert.Contains("1: " + record.ToLongTimeString() + "     " + record.ToLongDateString() + "\n2:  \n", access);
                // The 8, 3 pair at 0x03E0 shows as a day and a month; the 10 after 0x09 at 0x0020
                // shows as seconds.
                Assert.Contains("\n1: 8 марта\n", text);
                Assert.Contains("\n1: Время, 10 секунд\n", text);
            }
        }

        [Fact]
        public void ShortReportShowsClockAndTotals()
        {
            using (Line line = new Line())
            {
                DateTime clock = new DateTime(2026, 12, 13, 10, 0, 0);
                line.Meter.Clock = clock;
                line.Meter.Rom = 0x23;
                line.Meter.Totals[1] = 5000000;
                Put(line, 0x0075, 0x34, 0x12);

                string text = Read(line, "GetDataLite");

                // Only hours and minutes are compared, since the meter's clock runs on from
                // 10:00:00 while the read goes on.
                Assert.Contains("Дата и время создания: " + clock.ToLongTimeString().Substring(0, 5), text);
                Assert.Contains(clock.ToLongDateString() + "\n", text);
                // The configuration bytes at 0x0075 are low first, so 34 12 gives 0x1234, and ROM
                // byte 0x23 shows as 2.3.
                Assert.Contains("Идентификатор конфигурации счетчика: " + 0x1234 + "\n", text);
                Assert.Contains("Версия ПЗУ: " + 2.3.ToString() + "\n", text);
                Assert.Contains("Тариф 1: 5000\n", text);
                Assert.DoesNotContain("Праздничные даты", text);
            }
        }

        [Fact]
        public void UnsetClockLeavesTheRestOfTheReport()
        {
            using (Line line = new Line())
            {
                // Every clock byte reads FF, yet the rest of the report must still appear.
                line.Meter.ClockUnset = true;
                Put(line, 0x0000, 0x34, 0x05, 0x12, 0x25);
                Assert.Contains("Заводской номер: " + 0x120534 + "\n", Read(line, "GetDataLite"));
            }
        }

        /// <summary>A meter whose replies from the monthly energy area come back garbled.</summary>
        class GarbledMonths : Meter2726
        {
            public override byte[] Answer(byte[] f)
            {
                byte[] reply = base.Answer(f);
                // Memory replies from 0x0580 up get a wrong first byte, and their last byte no
                // longer matches the XOR.
                if (f[0] == 0x72 && (f[1] | f[2] << 8) >= 0x0580)
                    reply[0] = 0x00;
                return reply;
            }
        }

        [Fact]
        public void GarbledMonthsEndInLinkErrorInsteadOfHanging()
        {
            using (Line line = new Line(meter: new GarbledMonths()))
                Ui.Run(() =>
                {
                    frmMain main = Ui.ShowMain();
                    Ui.Connect(main, line.ProgramEnd);
                    // The report comes back empty, and the status shows the link error.
                    Assert.Equal("", Ui.Report(main, "GetData"));
                    Assert.Equal("Ошибка связи со счетчиком!", main.lblStatus.Text);
                });
        }

        [Fact]
        public void SilentMeterEndsInLinkError()
        {
            using (Line line = new Line(withMeter: false))
                Ui.Run(() =>
                {
                    frmMain main = Ui.ShowMain();
                    Ui.Connect(main, line.ProgramEnd);
                    Assert.Equal("", Ui.Report(main, "GetDataLite"));
                    Assert.Equal("Ошибка связи со счетчиком!", main.lblStatus.Text);
                    // After the failed read, the full-report button is enabled again.
                    Assert.True(Ui.Get<Button>(main, "GetData").Enabled);
                });
        }

        [Theory]
        [InlineData(0x25, "5")]
        [InlineData(0x05, "-5")]
        public void TimeCorrectionSignComesFromBit20(byte stored, string shown)
        {
            using (Line line = new Line())
            {
                // Byte 3 with 0x20 set shows 5 and without it shows -5; the low bits give 5 in
                // both.
                line.Meter.Memory[0x0003] = stored;
                Assert.Contains("Коэффициент коррекции таймера: " + shown + "\n", Read(line, "GetDataLite"));
            }
        }

        [Theory]
        [InlineData(2026, 6, 26, 3, "2026")]
        [InlineData(2026, 6, 5, 3, "2025")]
        [InlineData(2026, 6, 5, 11, "2015")]
        [InlineData(2005, 6, 3, 11, "2003")]
        [InlineData(2026, 6, 255, 255, "255")]
        public void YearTakesItsDecadeFromTheMetersClock(int currentYear, int currentMonth, byte year, byte month, string expected)
        {
            // Each row gives the meter's current year and month, a stored year and month byte, and
            // the year text expected; 255 in both stays 255.
            Global.currentYearFromCounter = currentYear;
            Global.currentMonthFromCounter = currentMonth;
            Assert.Equal(expected, Global.MakeCorrectYear(year, month));
        }
    }
}
