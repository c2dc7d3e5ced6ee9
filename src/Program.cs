using log4net;
using ProxyTask.Utility;
using System;
using System.Threading;

namespace ProxyTask
{
    class Program
    {
        static ILog log;
        static void Main(string[] args)
        {
            LogHelper.Log4NetInit();
            log = LogHelper.Log();
            // The job runs on a separate foreground thread.
            Thread thread = new Thread(RunProxyTask);
            thread.Name = "AgentTask";
            thread.Start();

            // Console.Read blocks the main thread until input arrives, keeping the process open
            // after the worker thread finishes printing its status lines.
            Console.Read();
        }

        static void RunProxyTask()
        {
            Console.Title = "";
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("Start");
            ProxyTask task = new ProxyTask();
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("已执行 ");
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("系统资源不足,请加大重试时间");
        }
    }
}
