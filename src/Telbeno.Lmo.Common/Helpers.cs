using System.Diagnostics;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// Helpers
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Gets the processes by name.
        /// </summary>
        /// <param name="processName">Name of the process.</param>
        /// <returns>The running processes of that name.</returns>
        public static Process[] GetProcessesByName(string processName)
        {
            // Returns an empty array, not null, when no process has that name.
            return Process.GetProcessesByName(processName);
        }
    }
}
