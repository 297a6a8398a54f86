using System.Text;

namespace NorsaVex.OPCServer.OPCUtils
{
    /// <summary>
    /// Writes bytes as a hex dump.
    /// </summary>
    public static class DumpConverter
    {
        /// <summary>
        /// One line per <paramref name="bytesPerLine"/> bytes, optionally led by the offset and followed by the printable characters.
        /// </summary>
        public static string Convert(byte[] data, int bytesPerLine, bool withOffset, bool withText, bool upperCase)
        {
            var dump = new StringBuilder();
            var hexFormat = upperCase ? "{0:X2} " : "{0:x2} ";
            for (int line = 0; line < data.Length; line += bytesPerLine)
            {
                if (withOffset) dump.AppendFormat("{0:X8}: ", line);
                int end = System.Math.Min(line + bytesPerLine, data.Length);
                for (int i = line; i < end; i++) dump.AppendFormat(hexFormat, data[i]);
                if (withText)
                {
                    dump.Append(' ', 3 * (bytesPerLine - (end - line)));
                    for (int i = line; i < end; i++) dump.Append(data[i] >= 32 && data[i] < 127 ? (char)data[i] : '.');
                }
                dump.AppendLine();
            }
            return dump.ToString();
        }
    }
}
