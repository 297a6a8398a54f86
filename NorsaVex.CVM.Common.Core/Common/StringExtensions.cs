namespace NorsaVex.Common.Core.Extensions
{
    /// <summary>
    /// Extensions of strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Formats the string with the arguments, as string.Format does.
        /// </summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
