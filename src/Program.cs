/*
 * Runs FormMain as the application window on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace initCamera
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FormMain());
        }
    }
}
