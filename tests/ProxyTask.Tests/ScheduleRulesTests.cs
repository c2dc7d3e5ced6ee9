using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace ProxyTask.Tests
{
    public class ScheduleRulesTests
    {
        static readonly string Dir = Directory.CreateTempSubdirectory().FullName;
        static readonly string PlanFile = Path.Combine(Dir, "Plan.xml");

        /// <summary>
        /// The static constructor runs before any test here, so every pass reads this config and
        /// its XmlPath points at PlanFile.
        /// </summary>
        static ScheduleRulesTests()
        {
            string config = Path.Combine(Dir, "tests.config");
            File.WriteAllText(config, "<configuration><appSettings>" +
                $"<add key='XmlPath' value='{PlanFile}'/><add key='Interval' value='3600000'/></appSettings></configuration>");
            // Points the app's configuration at the file written above; it must be set before the
            // first ProxyTask is created.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", config);
        }

        /// <summary>Runs one pass over PlanFile under a month-first culture and returns what the plans printed.</summary>
        static string RunPass()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            var output = new StringWriter();
            Console.SetOut(output);
            var task = new ProxyTask();
            // Stopping the timer leaves the direct ReadXMLFile call below as the only pass over
            // the file.
            task.timer.Stop();
            task.ReadXMLFile();
            return output.ToString();
        }

        static string Stamp(string name) => Schedule.LastExecDate(Schedule.Read(PlanFile)[name]);

        [Fact]
        public void DuePlansRunTheirPlanAndAreStamped()
        {
            Schedule.Write(PlanFile, $"Cdr|cdr|true||Daily||{Schedule.At(0)}", $"Firewall|fw|true|25.01.2026 09:00:00|Daily||{Schedule.At(0)}");

            string output = RunPass();

            Assert.Contains("plan 0", output);
            Assert.Contains("plan 1", output);
            // Stamps are written day-first, so they are parsed with tr-TR, not the en-US culture
            // the pass ran under.
            Assert.True((DateTime.Now - DateTime.Parse(Stamp("cdr"), new CultureInfo("tr-TR"))).TotalMinutes < 1);
            Assert.NotEqual("25.01.2026 09:00:00", Stamp("fw"));
        }

        [Fact]
        public void WeeklyAndMonthlyPlansRunOnlyOnTheirDays()
        {
            // (weekday + 1) % 7 is tomorrow, wrapping Saturday 6 to 0. day % 28 + 1 is never today
            // (5 gives 6, 28 gives 1), so "other" plans are never due.
            int weekday = (int)DateTime.Now.DayOfWeek, day = DateTime.Now.Day;
            Schedule.Write(PlanFile,
                $"Cdr|week today|true||Weekly|{(weekday + 1) % 7},{weekday}|{Schedule.At(0)}",
                $"Cdr|week other|true||Weekly|{(weekday + 1) % 7}|{Schedule.At(0)}",
                $"Cdr|month today|true||Monthly|{day % 28 + 1},{day}|{Schedule.At(0)}",
                $"Cdr|month other|true||Monthly|{day % 28 + 1}|{Schedule.At(0)}");

            RunPass();

            Assert.NotEqual("", Stamp("week today"));
            Assert.Equal("", Stamp("week other"));
            Assert.NotEqual("", Stamp("month today"));
            Assert.Equal("", Stamp("month other"));
        }

        [Fact]
        public void PlansThatAreNotDueAreWrittenBackUnchanged()
        {
            // Each item fails one rule: inactive, stamped two minutes ago, unhandled type, hour
            // ahead, or hour 24.
            string[] items =
            {
                $"Cdr|inactive|false||Daily||{Schedule.At(0)}",
                $"Cdr|ran lately|true|{DateTime.Now.AddMinutes(-2):dd.MM.yyyy HH:mm:ss}|Daily||{Schedule.At(-1)}",
                $"Backup|other type|true||Daily||{Schedule.At(0)}",
                $"Cdr|ahead|true||Daily||{Schedule.At(5)}",
                "Firewall|bad hour|true||Daily||24|00",
            };
            Schedule.Write(PlanFile, items);

            string output = RunPass();

            Assert.Equal("", output);
            var written = Schedule.Read(PlanFile);
            foreach (string item in items)
            {
                Assert.Equal(item, written[item.Split('|')[1]]);
            }
        }

        [Theory]
        [InlineData("<Plans><Item/></Plans>")]
        [InlineData("<Items><Item><PlanType Type='Cdr'/><PlanName Name='cdr'/></Item></Items>")]
        public void UnreadableScheduleIsLeftUntouched(string content)
        {
            File.WriteAllText(PlanFile, content);

            RunPass();

            // Content must match byte for byte, so the file must not be rewritten.
            Assert.Equal(content, File.ReadAllText(PlanFile));
        }
    }
}
