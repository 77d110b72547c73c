using System;
using System.Windows.Forms;

using Bradelia;

namespace Example
{
    // Does the CAD host's part: opens the panel, prints each viewpoint message, and runs until
    // the panel is closed.
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var panel = (Form)Control.FromHandle(BradeliaHost.CreatePanel(Console.WriteLine));
            Application.Run(panel);
        }
    }
}
