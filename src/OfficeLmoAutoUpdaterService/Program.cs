using System.ServiceProcess;

namespace Telbeno.Lmo.AutoUpdater.Service
{
    /// <summary>
    /// Program
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the OfficeLmoAutoUpdaterService.
        /// </summary>
        public static void Main()
        {
            // Blocks while the service runs; the service control manager must start the process.
            ServiceBase.Run(new OfficeLmoAutoUpdaterService());
        }
    }
}
