/*
 * Starts the Windows Forms application with visual styles and runs Form1 on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace FixPoseChannels
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
