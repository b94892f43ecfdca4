/*
 * Checks which helper programs the service launches by replacing all three helpers with shell
 * scripts that append their own names to a record file. One test runs the service under
 * mono-service, waits for launches, sends SIGTERM and checks the stderr log. The other calls the
 * protected OnSessionChange by reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ExDisplayService.Tests
{
	public class ExDisplayServiceTests
	{
		private static readonly string Folder = Path.GetDirectoryName(typeof(ExDisplayService).Assembly.Location);
		private static readonly string Record = Path.Combine(Folder, "launched.txt");
		private static readonly string[] Helpers = { "ExDisplayAdmin.exe", "ExDisplayHookProcess32.exe", "ExDisplayHookProcess64.exe" };

		public ExDisplayServiceTests()
		{
			File.Delete(Record);
			foreach (string name in Helpers)
			{
				// Each stub appends its own name to the record, so this needs sh and chmod.
				File.WriteAllText(Path.Combine(Folder, name), "#!/bin/sh\necho " + name + " >> '" + Record + "'\n");
				Process.Start("chmod", "+x '" + Path.Combine(Folder, name) + "'").WaitForExit();
			}
		}

		private static string[] Launched(int expected)
		{
			// Polls up to 50 times at 100 ms, about five seconds, until the record has the
			// expected line count.
			for (int i = 0; i < 50 && (File.Exists(Record) ? File.ReadAllLines(Record).Length : 0) < expected; i++)
			{
				Thread.Sleep(100);
			}
			// The extra pause lets unwanted launches show up, so an expected count of 0 still
			// catches them.
			Thread.Sleep(300);
			return File.Exists(Record) ? File.ReadAllLines(Record).OrderBy(name => name).ToArray() : new string[0];
		}

		[Fact]
		public async Task StartLaunchesHelpersAndStopIsLogged()
		{
			var info = new ProcessStartInfo("mono-service", "--no-daemon -l:'" + Path.Combine(Folder, "service.lock") + "' -d:'" + Folder + "' ExDisplayService.exe")
			{
				UseShellExecute = false,
				RedirectStandardError = true
			};
			using (var service = Process.Start(info))
			{
				// Reading stderr asynchronously keeps a full pipe from blocking the service.
				var log = service.StandardError.ReadToEndAsync();
				string[] launched = Launched(3);
				Process.Start("kill", "-TERM " + service.Id).WaitForExit();
				Assert.True(service.WaitForExit(10000));
				Assert.Equal(Helpers, launched);
				string text = await log;
				Assert.Contains("6 3 OnStart()", text);
				Assert.Contains("6 3 OnStop()", text);
			}
		}

		[Theory]
		[InlineData(SessionChangeReason.ConsoleConnect, 3)]
		[InlineData(SessionChangeReason.SessionLogon, 0)]
		public void SessionChangeLaunchesHelpersOnlyOnConsoleConnect(SessionChangeReason reason, int count)
		{
			var change = (SessionChangeDescription)Activator.CreateInstance(typeof(SessionChangeDescription),
				BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { reason, 1 }, null);
			typeof(ServiceBase).GetMethod("OnSessionChange", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(new ExDisplayService(), new object[] { change });
			// ConsoleConnect expects all three helpers, and SessionLogon expects an empty record.
			Assert.Equal(Helpers.Take(count), Launched(count));
		}
	}
}
