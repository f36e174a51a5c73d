using System;
using System.IO;
using System.Windows.Forms;

namespace sollaVel.Utils
{
    public class ErrorLog
    {
        /// <summary>
        /// Appends a dated line to the named log beside the program.
        /// </summary>
        public static void WriteToErrorLog(string fileName, string message, string stackTrace, string title, string info)
        {
            try
            {
                string path = Path.Combine(Application.StartupPath, fileName.TrimStart('\\', '/'));
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + title + " | " + message
                    + " | " + stackTrace + " | " + info + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
