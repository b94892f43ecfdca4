using System.ServiceProcess;

namespace ExDisplayService
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
		{
			ServiceBase[] ServicesToRun = new ServiceBase[]
			{
				new ExDisplayService()
			};
			// Blocks while the service runs; the service control manager must start this process.
			ServiceBase.Run(ServicesToRun);
		}
	}
}
