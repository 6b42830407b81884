/*
 * Declares the directory existence check and creation that DirectoryWrapper forwards to
 * System.IO.Directory.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IDirectoryWrapper
    {
        bool Exists(string path);
        void CreateDirectory(string path);
    }
}
