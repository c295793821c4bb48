/*
 * Records the GUI application as current, enables visual styles and runs the main window until it
 * closes.
 */
using System;
using System.Windows.Forms;
using GarsaLio.GalvoNix;

namespace GarsaLio
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioGuiApp);
            Application.EnableVisualStyles();
            Application.Run(new frmMain());
        }
    }
}
