using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace Core.SignServer.JAVA
{
    public class ProcessManager
    {
        /// <summary>
        /// Brings the windows of the process (this program) to the front.
        /// </summary>
        public static void SetProcessAlwaysTop(Process process)
        {
            try
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.BeginInvoke((MethodInvoker)(() =>
                    {
                        form.TopMost = true;
                        form.Activate();
                    }));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SetProcessAlwaysTop: " + ex.Message);
            }
        }
    }
}
