using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ProxyTask.Tests
{
    /// <summary>
    /// Writes and reads schedule files. An item is its eight values joined by '|':
    /// PlanType|PlanName|Active|LastExecDate|TimeType|Day|Hour|Minute.
    /// </summary>
    static class Schedule
    {
        static readonly string[] Parts = { "PlanType/@Type", "PlanName/@Name", "IsActive/@Active", "LastExecDate/@LastExecDate",
            "TimeType/@Type", "TimeType/Day/@Day", "TimeType/Hour/@Hour", "TimeType/Minute/@Minute" };

        public static void Write(string path, params string[] items)
        {
            var xml = new StringBuilder("<Items>");
            foreach (string[] v in items.Select(item => item.Split('|')))
            {
                xml.Append($"<Item><PlanType Type='{v[0]}'/><PlanName Name='{v[1]}'/><IsActive Active='{v[2]}'/><LastExecDate LastExecDate='{v[3]}'/>");
                xml.Append($"<TimeType Type='{v[4]}'><Day Day='{v[5]}'/><Hour Hour='{v[6]}'/><Minute Minute='{v[7]}'/></TimeType></Item>");
            }
            File.WriteAllText(path, xml.Append("</Items>").ToString());
        }

        /// <summary>The hour and minute, "HH|mm", of the given number of minutes from now.</summary>
        public static string At(int minutes) => DateTime.Now.AddMinutes(minutes).ToString("HH|mm");

        public static string LastExecDate(string item) => item.Split('|')[3];

        /// <summary>Reads every item back in the same form, keyed by plan name.</summary>
        public static Dictionary<string, string> Read(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return doc.SelectNodes("Items/Item").Cast<XmlNode>()
                .Select(item => string.Join("|", Parts.Select(part => item.SelectSingleNode(part).Value)))
                .ToDictionary(item => item.Split('|')[1]);
        }
    }
}
