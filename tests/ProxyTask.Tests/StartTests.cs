using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ProxyTask.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartedProgramRunsDuePlansAndWritesTheScheduleBack()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // The build output is copied so the program runs from its own folder and finds the
            // config written next to it.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            // XmlPath is relative and resolves against WorkingDirectory, dir; the short Interval
            // lets the timer fire during the poll.
            File.WriteAllText(Path.Combine(dir, "ProxyTask.dll.config"), "<configuration><appSettings>" +
                "<add key='XmlPath' value='Schedule.xml'/><add key='Interval' value='500'/></appSettings></configuration>");
            string schedule = Path.Combine(dir, "Schedule.xml");
            string now = Schedule.At(0);
            string inactive = $"Cdr|off|false||Daily||{now}";
            Schedule.Write(schedule, $"Cdr|cdr|true||Daily||{now}", $"Firewall|fw|true||Daily||{now}", inactive);

            var start = new ProcessStartInfo("dotnet", "ProxyTask.dll")
            {
                WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            using Process process = Process.Start(start);
            var output = new StringBuilder();
            // OutputDataReceived fires on another thread, hence the lock.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();

            Dictionary<string, string> items = null;
            // At most 150 polls of 200 ms, about 30 seconds; the loop stops once cdr carries a
            // stamp.
            for (int i = 0; i < 150 && (items == null || Schedule.LastExecDate(items["cdr"]) == ""); i++)
            {
                Thread.Sleep(200);
                try { items = Schedule.Read(schedule); } catch (Exception) { } // the program may be writing it
            }
            process.StandardInput.WriteLine();
            bool exited = process.WaitForExit(10000);
            // Killing keeps a hung program from outliving the test; the assertion on exited still
            // fails.
            if (!exited) process.Kill();
            process.WaitForExit(); // lets the last output lines arrive

            Assert.True(exited);
            string console = output.ToString();
            Assert.Contains("Start", console);
            Assert.Contains("INFO  Loggering - XML incleniyor...", console);
            Assert.Contains("ExecPlan: plan 0", console);
            Assert.Contains("ExecPlan: plan 1", console);
            Assert.NotEqual("", Schedule.LastExecDate(items["cdr"]));
            Assert.NotEqual("", Schedule.LastExecDate(items["fw"]));
            Assert.Equal(inactive, items["off"]);
        }
    }
}
