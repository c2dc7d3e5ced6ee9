using System;

namespace AgentTask
{
    public class AppInfo
    {
        /// <summary>
        /// The folder the program runs from, where its config.txt lies.
        /// </summary>
        public static string BasePath = AppDomain.CurrentDomain.BaseDirectory;
    }
}
