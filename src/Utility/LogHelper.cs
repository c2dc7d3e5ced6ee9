/*
 * Wraps log4net setup and logger lookup: Log4NetInit loads config.txt from AppInfo.BasePath, and
 * the Log overloads then return loggers by name, either a fixed default name or a caller-supplied
 * section.
 */
using AgentTask;
using log4net;
using log4net.Config;
using System;

namespace ProxyTask.Utility
{
    public class LogHelper
    {
        public static void Log4NetInit()
        {
            try
            {
                  // ConfigureAndWatch reapplies the configuration whenever config.txt changes, so
                  // logging edits take effect without a restart.
                  XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(System.IO.Path.Combine(AppInfo.BasePath, "config.txt")));
            }
            catch (Exception ex)
            {
                throw ex; 
            }  
        }
        /// <summary>
        /// 返回默认的日志记录
        /// </summary>
        /// <returns></returns>
        public static ILog Log()
        {
            try
            {
                return LogManager.GetLogger("Loggering");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 返回指定配置项的日志记录对象
        /// </summary>
        /// <param name="Section">Key配置项</param>
        /// <returns></returns>
        public static ILog Log(string Section)
        {
            try
            {
                // Calls with the same section name get the same named logger from log4net.
                return LogManager.GetLogger(Section);

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    }
}
