/*
 * Entry point that starts the main window.
 */
using System;
using System.Windows.Forms;
using CPS_NoneDisplay.Forms;

namespace CPS_NoneDisplay
{
    static class Program
    {
        /// <summary>
        /// Windows Forms requires a single-threaded apartment for its dialogs and UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }
}
