using System.Security.Cryptography;
using System.Xml.XPath;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.AutoUpdater.BusinessLogic
{
    /// <summary>
    /// PdfDataLoader
    /// </summary>
    public class PdfDataLoader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfDataLoader"/> class.
        /// </summary>
        public PdfDataLoader()
        {
        }
    }
}
