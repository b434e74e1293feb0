using System;
using System.Windows.Forms;

namespace LegalAIAssistant
{
    internal static class Program
    {
        // The main entry point: opens the main window.
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
