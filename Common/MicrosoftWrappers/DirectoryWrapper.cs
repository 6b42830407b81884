/*
 * Implements IDirectoryWrapper by forwarding each call to System.IO.Directory. CreateDirectory
 * also creates any missing parent folders and does nothing when the folder already exists.
 */
using System.IO;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    public class DirectoryWrapper : IDirectoryWrapper
    {
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
