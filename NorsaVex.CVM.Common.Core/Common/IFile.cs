using System.Text;

namespace NorsaVex.Common.Core.Interfaces
{
    /// <summary>
    /// Access to files, so that the file system can be replaced.
    /// </summary>
    public interface IFile
    {
        bool Exists(string path);

        byte[] ReadAllBytes(string path);

        void WriteAllBytes(string path, byte[] bytes);

        string ReadAllText(string path, Encoding encoding);
    }
}
