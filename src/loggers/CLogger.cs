using PstSplit.ToolDetails;
using System.IO;

namespace PstSplit.loggers
{
    /// <summary>
    /// The one logger: appends time-stamped lines to log.txt in the user's local application data
    /// folder, under the tool's name. Worker threads write too, so writes take a lock.
    /// </summary>
    public class CLogger
    {
        private static readonly CLogger _instance = new CLogger();
        private readonly object _lock = new object();
        private readonly string _folder;

        private CLogger()
        {
            _folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                CToolDetails.ToolName);
        }

        public static CLogger GetObject()
        {
            return _instance;
        }

        public void WriteLog(string text)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(_folder);
                File.AppendAllText(Path.Combine(_folder, "log.txt"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
            }
        }
    }
}
