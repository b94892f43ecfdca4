/*
 * Runs as a Windows service that starts a fixed set of executables from its own base directory on
 * the default desktop, through a native launcher DLL. Launches happen at service start and again
 * on each console connect; a 64-bit OS adds the 64-bit list to the 32-bit one.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace ExDisplayService
{
	public class ExDisplayService : ServiceBase
	{
		/// <summary>
		/// Module ID and level codes for logoutw; LogWrite always sends ID_EDS with STD.
		/// </summary>
		private const int ID_EDS = 6;
		private const int FUNC = 1;
		private const int DBG = 2;
		private const int STD = 3;
		private const int ERR = 4;

		private IContainer components;

		[DllImport("ExDisplayLauncher.dll", CharSet = CharSet.Unicode)]
		static extern UInt64 EDL_ExcuteOnDefaultDesktop(String lpName);

		// ログ出力API
		[DllImport("Log.dll", CharSet = CharSet.Unicode)]
		private static extern void logoutw(int moduleid, int level, String format, IntPtr args);

		private readonly string[] ApplicationNames32 = { 
			"ExDisplayAdmin.exe",
			"ExDisplayHookProcess32.exe",
		};
		private readonly string[] ApplicationNames64 = {
			"ExDisplayHookProcess64.exe"
		};
		public ExDisplayService()
		{
			InitializeComponent();
		}

		protected override void OnStart(string[] args)
		{
			LogWrite("OnStart()");

			RunExDisplayApps();
		}

		protected override void OnStop()
		{
			LogWrite("OnStop()");
		}

		/// <summary>
		/// Called only because InitializeComponent sets CanHandleSessionChangeEvent to true.
		/// </summary>
		protected override void OnSessionChange(SessionChangeDescription changeDescription)
		{
			switch (changeDescription.Reason)
			{
				case SessionChangeReason.ConsoleConnect:
					LogWrite("OnSessionChange() [ConsoleConnect]");
					RunExDisplayApps();
					break;
				default:
					break;
			}
			base.OnSessionChange(changeDescription);
		}

		private void LogWrite(String format, params object[] args)
		{
			// The message is fully formatted here, so no native argument list is passed.
			logoutw(ID_EDS, STD, String.Format(format, args), IntPtr.Zero);
		}

		private void RunExDisplayApps()
		{
			// For example, a 64-bit OS yields three names and a 32-bit OS yields two.
			var files = Environment.Is64BitOperatingSystem
					? ApplicationNames32.Concat( ApplicationNames64 )
					: ApplicationNames32;

			// The launches run concurrently, and ForEach returns only after every call completes.
			Parallel.ForEach(files, delegate(string name)
			{
				EDL_ExcuteOnDefaultDesktop(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
			});
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ServiceName = "ExDisplayService";
			this.CanHandleSessionChangeEvent = true;
		}

		#endregion
	}
}
