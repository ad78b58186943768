/*
 * Startup reads command-line switches onto the main form before it is shown. Each argument is
 * trimmed and lower-cased, so "/ALL" and " /all " both match. The form runs only if it has not
 * been disposed by then and CompleteCheckedList returns true.
 */
using System;
using System.Windows.Forms;

namespace AddOnInstaller
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            FrmMain frm = new FrmMain();
            
            foreach (string arg in args)
            {
                string sArg = arg.Trim().ToLower();

                if (sArg == "/all")
                    frm.InsAll = true;

                if (sArg == "/silent" || sArg == "silent")
                    frm.Silent = true;

                // ReadProgramList is called as soon as "/update" is met, so any "/all" or
                // "/silent" that comes later in args is not yet set on the form at that call.
                if (sArg == "/update")
                {
                    frm.IsUpdate = true;
                    frm.ReadProgramList();                                
                }
            }
            
            if (!frm.IsDisposed)
            {
                if (frm.CompleteCheckedList())
                    Application.Run(frm);
            }
            else
            {
                frm.Dispose();                    
            }            
        }
    }
}
