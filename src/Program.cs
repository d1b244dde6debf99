/*
 * Starts the program by running the main window's message loop.
 */
using System;
using System.Windows.Forms;

namespace EC2726
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
