/*
 * Implements IFile by passing each call directly to System.IO.File, so code written against IFile
 * reaches the real file system through this class and can be handed another implementation
 * instead.
 */
using System.Text;
using NorsaVex.Common.Core.Interfaces;

namespace NorsaVex.Common.Core.Tools
{
    /// <summary>
    /// <see cref="IFile"/> over the file system.
    /// </summary>
    public class File : IFile
    {
        public bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public byte[] ReadAllBytes(string path)
        {
            return System.IO.File.ReadAllBytes(path);
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            System.IO.File.WriteAllBytes(path, bytes);
        }

        public string ReadAllText(string path, Encoding encoding)
        {
            return System.IO.File.ReadAllText(path, encoding);
        }
    }
}
