/*
 * Application-wide static state: the executable's folder, the main form, parsed command-line
 * arguments, an admin flag, an exit-cancel flag and a single shared file log. LogOpen must run
 * before logging, because Log, LogFilePath and LogClose do nothing or return null while no log is
 * open. Log and LogClose hand the actual write or close to a thread-pool thread through
 * BeginInvoke, so they return before it happens.
 */
using System;
using System.IO;
using System.Windows.Forms;
using NSpring.Logging;
using NSpring.Logging.Loggers;

namespace Bratetia
{
	public class AppInfo
	{
		static string	appPath	= null;
		public static string	AppPath
		{
			get	{ 
				// Computed on first read only; assigning null through the setter makes the next
				// read compute it again.
				if (appPath==null) 
				{
					// The trailing backslash lets callers append a file name directly; for an
					// executable in C:\Tools this yields "C:\Tools\".
					appPath = Path.GetDirectoryName(Application.ExecutablePath) + @"\";
				}
				return appPath;
			}
			set
			{
				appPath = value;
			}
		}

		static System.Windows.Forms.Form mainForm;
		public static System.Windows.Forms.Form MainForm
		{
			get{return mainForm;}
			set{mainForm = value;}
		}

		static CommandLineArgsHashTable	commandLineArgs;
		public static CommandLineArgsHashTable	CommandLineArgs
		{
			get{return commandLineArgs;}
			set{commandLineArgs = value;}
		}

		static bool					isUserAdmin;
		public static bool			IsUserAdmin
		{
			get{return isUserAdmin;}
			set{isUserAdmin = value;}
		}

		static FileLogger			logger;
		public static bool			LogIsOpen
		{
			get{return logger!=null && logger.IsOpen;}
		}
		
		public static string LogFilePath () 
		{
			if (logger == null) return null;
			return logger.FilePath;
		}

		public static void LogOpen ()
		{
			// Does nothing if a logger already exists, so repeated calls keep the first log.
			if (logger == null)
			{
				// carpeta local donde ira el log y los logs archivados
				string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				string dir = Path.Combine(path, Utils.AppName);
				string file = Path.Combine(dir, Utils.AppName + ".log");
				logger = new FileLogger(file, "{dd}/{mm}/{yyyy} {h}:{m}:{s}  [{ln:1w}]  {msg}");
				logger.IsFileClosingEnabled = true;
				logger.ArchiveDirectoryPath = dir;
				// 1048576 is 1024 × 1024 bytes; archived files go to the same folder as the live
				// log.
				logger.MaximumFileSize = 1048576; // un Megabyte
				logger.IsArchivingEnabled = true;
				logger.Open();
			}
		}

		public static void LogClose ()
		{
			if (LogIsOpen)
			{
				MethodInvoker method = new MethodInvoker(PerformLogClose);
				// EndInvoke is never called, so the caller does not see exceptions raised while
				// closing.
				method.BeginInvoke(null, null);
			}
		}

		public static void Log (string msg)
		{
			Log(Level.Info, msg);
		}

		public static void Log (Level level, string msg)
		{
			if (LogIsOpen)
			{
				LogMessageDelegate method = new LogMessageDelegate(PerformLogMessage);
				method.BeginInvoke(level, msg, null, null);
			}
		}

		public static void Log (Exception exc)
		{
			if (LogIsOpen)
			{
				LogExceptionDelegate method = new LogExceptionDelegate(PerformLogException);
				method.BeginInvoke(exc, null, null);
			}
		}


		delegate void LogExceptionDelegate (Exception exc);
		delegate void LogMessageDelegate (Level level, string msg);

		private static void PerformLogException (Exception exc)
		{
			// Checked again because the log may have been closed between queuing the call and
			// running it.
			if (LogIsOpen)
				logger.Log(exc);
		}

		private static void PerformLogMessage (Level level, string msg)
		{
			if (LogIsOpen)
				logger.Log(level, msg);
		}

		private static void PerformLogClose ()
		{
			if (logger != null)
			{
				logger.Log(Level.Info, "Log cerrado.");
				logger.Close();
				// Clearing the field makes LogIsOpen false and lets a later LogOpen create a fresh
				// logger.
				logger = null;
			}
		}

		static bool exitCancel=false;
		public static bool ExitCanceled
		{
			get{return exitCancel;}
			set{exitCancel = value;}
		}
	}
}
