/*
 * Starts the Windows Forms application. Unhandled exceptions on the UI thread are caught and
 * logged through Application.ThreadException, and those from other threads are logged through the
 * AppDomain event. A named single-instance guard runs SerialModForm only in the first process; a
 * later launch calls RaiseOtherProcess instead. On a system shutdown, the session-ending hook
 * calls SerialModForm.SessionEnds.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using MSCPLComms;

namespace SolriNor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main ()
	{
		Application.EnableVisualStyles ();
		Application.SetCompatibleTextRenderingDefault (false);
		// Must be called before any window is created, which is why it comes ahead of the guard
		// and the form.
		Application.SetUnhandledExceptionMode (UnhandledExceptionMode.CatchException);

		AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler (CurrentDomain_UnhandledException);
		Application.ThreadException += new ThreadExceptionEventHandler (Application_ThreadException);
		Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler (SystemEvents_SessionEnding);

		try
		{
			// The using block holds the guard for as long as Application.Run is running, and every
			// launch must pass the same key for the guard to find the running copy.
			using (SpecialServices.SingleProgramInstance spi = new SpecialServices.SingleProgramInstance ("x5k6yz"))
			{
				if (spi.IsSingleInstance)
					Application.Run (new SerialModForm ());
				else
					spi.RaiseOtherProcess ();
			}
		}
		catch (Exception ex)
		{
			// Exceptions thrown during startup or from Run are only shown to the user.
			MessageBox.Show (ex.Message);
		}
	}

        static void SystemEvents_SessionEnding (object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            // Only SystemShutdown triggers SessionEnds; a logoff does not.
            if (e.Reason == Microsoft.Win32.SessionEndReasons.SystemShutdown)
            {
                SerialModForm.SessionEnds ();
            }
        }

        /// <summary>
        /// Only logs the exception; it does not keep the process alive.
        /// </summary>
        static void CurrentDomain_UnhandledException (object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Log (ErrorLevel.FATAL_ERROR, "Unhandled exception1 " + e.ExceptionObject.ToString ());
        }

        static void Application_ThreadException (object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            if (e.Exception == null)
                Logger.Log (ErrorLevel.FATAL_ERROR, "Thread Unhandled exception2 null(2)");
            else
                Logger.Log (ErrorLevel.FATAL_ERROR, "Thread Unhandled exception2 " + e.Exception.Message);
        }

    }
}
