using System;
using System.Windows.Forms;

namespace sollaVel
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form window = new Form { Text = "Token Signing" };
            WebSocket.Start(window.Handle);
            Application.Run(window);
        }
    }
}
