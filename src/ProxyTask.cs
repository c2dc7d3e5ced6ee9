/*
 * Polls a schedule stored in an XML file on a timer and runs plans whose set time has come. Each
 * tick, ReadXMLFile reads every Item under the Items root into an XMLClass and decides whether
 * that plan is due today and inside its time window. A due plan calls ProxyInfo.ExecPlan with 0 or
 * 1, depending on its plan type, and stamps its LastExecDate. CreateXMLFile then rewrites the
 * whole file from the collected items. Both methods use the shared filePath, so the file they read
 * is the file they overwrite.
 */
using ObteVel.BLL;
using log4net;
using ProxyTask.Utility;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Timers;
using System.Xml;

namespace ProxyTask
{
    public class ProxyTask
    {
        public Timer timer;
        /// <summary>
        /// Static, and assigned again by every constructor call.
        /// </summary>
        private static ILog log;
        private string filePath;
        // Dates in the schedule are written and read as Turkish dates (dd.MM.yyyy), whatever the
        // culture the program runs under.
        private static readonly CultureInfo dateCulture = CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>
        /// Polling starts at once, but the first read happens only after one full interval.
        /// </summary>
        public ProxyTask()
        {
            log = LogHelper.Log();
            filePath = ConfigurationManager.AppSettings["XmlPath"];
            // System.Timers.Timer takes its interval in milliseconds, so the Interval setting must
            // be a positive number.
            timer = new Timer(Convert.ToDouble(ConfigurationManager.AppSettings["Interval"]));
            timer.Elapsed += timer_Elapsed;
            timer.Start();
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ReadXMLFile();
            }
            catch (Exception ex)
            {
                log.Error("@Åemer sistemi hatasÄ±!", ex);
            }
        }

        /// <summary>
        /// Any exception in this method is logged by its own catch, and in that case the file is
        /// not rewritten.
        /// </summary>
        public void ReadXMLFile()
        {
            try
            {
                ProxyInfo proxyInfo = new ProxyInfo();
                log.Info("XML incleniyor...");
                // An empty path throws into the catch below, so nothing is read or written on this
                // tick.
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    throw new Exception("xml yolu boÅ");
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);
                XmlNode root = doc.SelectSingleNode("Items");
                if (root == null)
                {
                    throw new Exception("xmlde Items etiketi alÄ±namadÄ±!");
                }
				XmlNodeList xnl = root.ChildNodes;
				List<XMLClass> xList = new List<XMLClass>();
				// Each child is cast to XmlElement, so a non-element child such as an XML comment
				// throws and aborts the whole pass.
				foreach (XmlNode xn in xnl)
				{
					XMLClass item = new XMLClass();
					XmlElement xe = (XmlElement)xn;
					// A missing child element or attribute makes these lookups throw a
					// NullReferenceException, which stops the pass for all items and leaves the
					// file unchanged.
					string lastExecDate = xe.GetElementsByTagName("LastExecDate")[0].Attributes["LastExecDate"].Value.ToString();
					string planName = xe.GetElementsByTagName("PlanName")[0].Attributes["Name"].Value.ToString();
					string planType = xe.GetElementsByTagName("PlanType")[0].Attributes["Type"].Value.ToString();
					string isActive = xe.GetElementsByTagName("IsActive")[0].Attributes["Active"].Value.ToString();
					string timeType = xe.GetElementsByTagName("TimeType")[0].Attributes["Type"].Value.ToString();

					log.Debug($"isActive: {isActive}, planType:{planType}, timeType:{timeType}, planName: {planName}");

					XmlElement element = (XmlElement)xe.GetElementsByTagName("TimeType")[0];
					string day = element.GetElementsByTagName("Day")[0].Attributes["Day"].Value.ToString();
					string hour = element.GetElementsByTagName("Hour")[0].Attributes["Hour"].Value.ToString();
					string minute = element.GetElementsByTagName("Minute")[0].Attributes["Minute"].Value.ToString();
					int hourInt;
					int minuteInt;

					// Every raw value is copied before any check, so an item that is skipped is
					// still written back as it was read.
					item.PlanType = planType;
					item.PlanName = planName;
					item.TimeType = timeType;
					item.IsActive = isActive;
					item.Day = day;
					item.Hour = hour;
					item.Minute = minute;
					item.LastExecDate = lastExecDate;

					// Only the exact, case-sensitive text "true" counts as active.
					if (string.IsNullOrWhiteSpace(planName) ||
						string.IsNullOrWhiteSpace(planType) ||
						String.IsNullOrWhiteSpace(timeType) ||
						string.IsNullOrWhiteSpace(isActive) || !isActive.Equals("true"))
					{
						xList.Add(item);
						continue;
					}

					// Day is a comma-separated list of numbers. For example, "1,3" gives [1, 3]. A
					// non-numeric entry makes Convert.ToInt32 throw a FormatException, which
					// aborts the pass.
					string[] days = day.Split(',');
					int[] dayNumbers = new int[days.Length];
					for (int i = 0; i < days.Length; i++)
					{
						if (string.IsNullOrWhiteSpace(days[i]))
						{
							continue;
						}
						dayNumbers[i] = Convert.ToInt32(days[i]);
					}
					bool isRunDay = false;

					int.TryParse(hour, out hourInt);
					int.TryParse(minute, out minuteInt);

					// A plan whose hour is outside 0 to 23 or whose minute is outside 0 to 59 is
					// kept in the file but never run.
					if (((hourInt >= 0) && hourInt < 24 && (minuteInt >= 0) && (minuteInt < 60)) == false)
					{
						xList.Add(item);
						continue;
					}

					// Daily ignores Day. Weekly compares Day against DayOfWeek numbers, where
					// Sunday is 0 and Saturday is 6, so "1,3" matches Monday and Wednesday.
					// Monthly compares against the day of the month, so "15" runs on the 15th. Any
					// other TimeType leaves isRunDay false.
					if (timeType == "Daily")
					{
						isRunDay = true;
					}
					else if (timeType == "Weekly")
					{
						isRunDay = dayNumbers.Contains((int)DateTime.Now.DayOfWeek);
					}
					else if (timeType == "Monthly")
					{
						isRunDay = dayNumbers.Contains(DateTime.Now.Day);
					}

					// LastExecDate is parsed with dateCulture, which also writes it in the format
					// shown below.
					if (!string.IsNullOrWhiteSpace(lastExecDate))
					{
						DateTime lastExecTime = Convert.ToDateTime(lastExecDate, dateCulture);
						// For example, a last run at 09:05:30 blocks the plan until 09:15:30.
						if (lastExecTime.AddMinutes(10) >= DateTime.Now)
						{
							xList.Add(item);
							continue;
						}
					}

					if (isRunDay)
					{
						// The raw Hour and Minute text is appended to today's date. Hour "9" and
						// Minute "5" give "dd.MM.yyyy 9:5", which parses as 09:05. If parsing
						// fails, dateTime stays DateTime.MinValue, and the window check below
						// fails.
						var date = $"{DateTime.Now.Date.ToString("dd.MM.yyyy", dateCulture)} {hour}:{minute}";
						DateTime dateTime;
						DateTime.TryParse(date, dateCulture, DateTimeStyles.None, out dateTime);
						log.Info($"CDR yapÄ±lacak vakit: {date}");
						// A set time of 09:00 matches any tick from 09:00 through 09:09, so a plan
						// runs from its set time to nine minutes after it. The 10-minute
						// LastExecDate check above stops a second run inside this window.
						if (dateTime <= DateTime.Now &&
							dateTime >= DateTime.Now.AddMinutes(-9))
						{
							// Cdr calls ExecPlan(0) and Firewall calls ExecPlan(1). Any other plan
							// type does nothing and leaves LastExecDate unchanged. LastExecDate is
							// set only after ExecPlan returns, so if ExecPlan throws, the pass
							// ends and no run time is saved.
							switch (planType)
							{
								case "Cdr":
									log.Info("aktif!, planName= "+planName);
									proxyInfo.ExecPlan(0);
									item.LastExecDate = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", dateCulture);
									log.Info("planName: " + planName + ", LastExecDate:" + item.LastExecDate);
									break;

								case "Firewall":
									log.Info("aktif!, planName= "+planName);
									proxyInfo.ExecPlan(1);
									item.LastExecDate = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", dateCulture);
									log.Info("planName: " + planName + ", LastExecDate:" + item.LastExecDate);
									break;

								default:
									break;
							}
						}
					}

					// Every path through the loop adds its item exactly once, so the rewritten
					// file keeps the same items in the same order.
					xList.Add(item);
				}

				// Reached only when every item has been processed without an exception.
				CreateXMLFile(xList);
			}
            catch (Exception ex)
            {
                log.Error("xml okuma esnasÄ±nda hata oluÅtu. ", ex);
            }
        }

        /// <summary>
        /// Builds a fresh document with an empty Items root and adds one Item per list entry. Each
        /// value is written both as element text and as an attribute, and ReadXMLFile reads back
        /// only the attributes. The order of the elements matches what ReadXMLFile looks up by tag
        /// name.
        /// </summary>
        public void CreateXMLFile(List<XMLClass> list)
        {
            XmlDocument x = new XmlDocument();
            x.Load(filePath);
            var xml = @"<?xml version=""1.0"" encoding=""utf-8""?>
                        <Items>
                        </Items>";

            x.LoadXml(xml);
            XmlNode root = x.SelectSingleNode("Items");
            foreach (XMLClass item in list)
            {
                XmlElement Item = x.CreateElement("Item");

                XmlElement xmlElement = x.CreateElement("PlanType");
                xmlElement.InnerText = item.PlanType;
                XmlAttribute attr = x.CreateAttribute("Type");
                attr.Value = item.PlanType;
                xmlElement.SetAttributeNode(attr);
                Item.AppendChild(xmlElement);

                XmlElement xmlElement1 = x.CreateElement("PlanName");
                xmlElement1.InnerText = item.PlanName;
                XmlAttribute attr1 = x.CreateAttribute("Name");
                attr1.Value = item.PlanName;
                xmlElement1.SetAttributeNode(attr1);
                Item.AppendChild(xmlElement1);

                XmlElement xmlElement2 = x.CreateElement("IsActive");
                xmlElement2.InnerText = item.IsActive;
                XmlAttribute attr2 = x.CreateAttribute("Active");
                attr2.Value = item.IsActive;
                xmlElement2.SetAttributeNode(attr2);
                Item.AppendChild(xmlElement2);

                XmlElement xmlElement3 = x.CreateElement("LastExecDate");
                xmlElement3.InnerText = item.LastExecDate;
                XmlAttribute attr3 = x.CreateAttribute("LastExecDate");
                attr3.Value = item.LastExecDate;
                xmlElement3.SetAttributeNode(attr3);
                Item.AppendChild(xmlElement3);

                XmlElement xmlElement4 = x.CreateElement("TimeType");
                xmlElement4.InnerText = item.TimeType;
                XmlAttribute attr4 = x.CreateAttribute("Type");
                attr4.Value = item.TimeType;
                xmlElement4.SetAttributeNode(attr4);
                Item.AppendChild(xmlElement4);

                // Day, Hour and Minute are nested under TimeType, because ReadXMLFile looks for
                // them inside that element.
                XmlElement xmlElement5 = x.CreateElement("Day");
                xmlElement5.InnerText = item.Day;
                XmlAttribute attr5 = x.CreateAttribute("Day");
                attr5.Value = item.Day;
                xmlElement5.SetAttributeNode(attr5);
                xmlElement4.AppendChild(xmlElement5);

                XmlElement xmlElement6 = x.CreateElement("Hour");
                xmlElement6.InnerText = item.Hour;
                XmlAttribute attr6 = x.CreateAttribute("Hour");
                attr6.InnerText = item.Hour;
                xmlElement6.SetAttributeNode(attr6);
                xmlElement4.AppendChild(xmlElement6);

                XmlElement xmlElement7 = x.CreateElement("Minute");
                xmlElement7.InnerText = item.Minute;
                XmlAttribute attr7 = x.CreateAttribute("Minute");
                attr7.InnerText = item.Minute;
                xmlElement7.SetAttributeNode(attr7);
                xmlElement4.AppendChild(xmlElement7);

                root.AppendChild(Item);
			}
			// Overwrites the schedule file with the rebuilt document, including any updated
			// LastExecDate values.
			x.Save(filePath);
        }

        /// <summary>
        /// Holds one Item's values as strings exactly as read, carried from ReadXMLFile to
        /// CreateXMLFile. LastExecDate is the only value that changes between them.
        /// </summary>
        public class XMLClass
        {
            public string PlanType { get; set; }
            public string PlanName { get; set; }
            public string TimeType { get; set; }
            public string IsActive { get; set; }
            public string Day { get; set; }
            public string Hour { get; set; }
            public string Minute { get; set; }
            public string LastExecDate { get; set; }
        }
    }
}
