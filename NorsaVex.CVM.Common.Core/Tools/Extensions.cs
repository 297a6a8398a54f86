#region

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using NorsaVex.CVM.Common.Core.Enumerations;
using log4net;
using Microsoft.Win32;

#endregion

namespace NorsaVex.CVM.Common.Core.Tools
{
    /// <summary>
    ///     Provides extended extension methods
    /// </summary>
    public static class Extensions
    {
        private static ILog log = LogManager.GetLogger(typeof(Extensions));

        public static void CloseOrAbort(this ServiceHost host)
        {
            // Extension method
            if (host == null) return;
            // Close on a faulted host throws, so a faulted host is aborted instead.
            if (host.State == CommunicationState.Faulted)
            {
                host.Abort();
                return;
            }
            host.Close();
        }

        private static string GetRelativeParentPath(this string startPath, string target)
        {
            return GetRelativeParentPath(startPath, target, string.Empty);
        }

        private static string GetRelativeParentPath(this string startPath, string target, string minLevel)
        {
            var dir = new DirectoryInfo(startPath);
            while (dir.Parent != null && (dir.Name != target || (!string.IsNullOrEmpty(minLevel) && dir.FullName.Contains(minLevel)))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        ///     Returns exception message, by concatenating all messages including inner exceptions
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetInnerExceptionCascade(this Exception ex)
        {
            var currentException = ex;
            // The text starts with a newline, and every message is followed by two line breaks.
            var msgBld = new StringBuilder(Environment.NewLine);
            msgBld.AppendLine(currentException.Message + Environment.NewLine);
            while (currentException.InnerException != null)
            {
                msgBld.AppendLine(currentException.InnerException.Message + Environment.NewLine);
                currentException = currentException.InnerException;
            }
            return msgBld.ToString();
        }

        /// <summary>
        ///     Checks if provided worksheet is a part of collector data template 
        /// </summary>
        /// <param name="worksheet">worksheet name, ex. "__Plant_A__4"</param>
        /// <param name="plantName">plant name - returned if a match (above) found</param>
        /// <returns></returns>
        public static bool ValidateWorksheetNameAndExtractPlantName(this string worksheet, out string plantName)
        {
            // The match is not anchored at the end, so "__Plant_A__4x" also matches. Because of
            // the lazy group, "__a__b__1" yields "a__b".
            const string exp = @"^__([a-zA-Z0-9_]+?)__\d+";
            var collection = Regex.Matches(worksheet, exp);
            if (collection.Count > 0)
            {
                plantName = collection[0].Groups[1].Value;
                return true;
            }
            plantName = string.Empty;
            return false;
        }
        
        /// <summary>
        ///     Serializes object to XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objectToSerialize"></param>
        /// <returns></returns>
        public static string ToXml<T>(this T objectToSerialize)
        {
            // The serializer is built for the static type T, not the runtime type. A derived
            // instance passed as its base type may fail to serialize.
            var xmlSerializer = new XmlSerializer(typeof(T));
            var textWriter = new StringWriter();
            var xmlWriter = new XmlTextWriter(textWriter) {Formatting = Formatting.Indented};
            xmlSerializer.Serialize(xmlWriter, objectToSerialize);
            return textWriter.ToString();
        }

        /// <summary>
        ///     Serializes provided data to byte array
        /// </summary>
        /// <param name="graph"></param>
        /// <returns></returns>
        public static byte[] ToBytes(this object graph)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The runtime type is used here, so ToBytes(obj).ToObj<T>() works only when T
                // matches that runtime type.
                var xmlSerializer = new XmlSerializer(graph.GetType());
                xmlSerializer.Serialize(stream, graph);
                stream.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        ///     Deserializes provided byte array to object implementing ISerialization
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T ToObj<T>(this byte[] value)
        {
            using (MemoryStream stream = new MemoryStream(value))
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                return (T) xmlSerializer.Deserialize(stream);
            }
        }
        
        /// <summary>
        ///     Copies object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T Copy<T>(this T value)
        {
            // This makes a deep copy through an XML round trip, so only members that XmlSerializer
            // handles survive. Types need a public parameterless constructor.
            return value.ToBytes().ToObj<T>();
        }
        
        #region Datetime

        public static bool IsPositive(this TimeSpan difference)
        {
            // Zero counts as not positive.
            return Math.Sign(difference.Ticks) == 1;
        }

        public static bool HasDiff(this DateTime source, DateTime target, int diffTicks, out TimeSpan timeSpan)
        {
            timeSpan = source - target;
            // The comparison uses the absolute value, so the direction of the difference is
            // ignored. The signed difference is returned through timeSpan.
            return Math.Abs(timeSpan.Ticks) >= diffTicks;
        }

        public static double ToUnixTimeStamp(this DateTime dateTime)
        {
            // DateTime.Kind is not considered. A local time is measured as if it were UTC from
            // 1970-01-01, so 1970-01-02 00:00 gives 86400.
            return (dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public static DateTime IsoStringToDateTime(this string isoDateTimeString)
        {
            DateTime date;
            // If parsing fails, date keeps its default value, DateTime.MinValue. The caller cannot
            // tell a failed parse from a real MinValue.
            if (DateTime.TryParse(isoDateTimeString, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date)) return date;
            return date;
        }

        public static string ToIsoDateTimeString(this DateTime dateTime)
        {
            // Seven fractional digits keep full tick precision. No zone designator is written, so
            // the Kind is lost.
            return dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
        }

        #endregion

        /// <summary>
        ///     Converts an errorCodeType to an returninfo for easier interpretability of messages
        /// </summary>
        /// <param name="errorCodeType">The error code to transform</param>
        /// <returns>Returns a returninfo generated from the errorCodeType</returns>
        public static ReturnInfo AsReturnInfo(this ErrorCodeType errorCodeType)
        {
            return new ReturnInfo
                   {
                       ErrorCodeType = errorCodeType, ErrorCode = (int) errorCodeType, ErrorText = errorCodeType.ToString()
                   };
        }

        /// <summary>
        ///     Converts an errorCodeType to an returninfo for easier interpretability of messages
        /// </summary>
        /// <param name="errorCodeType">The error code to transform</param>
        /// <returns>Returns a returninfo generated from the errorCodeType index added</returns>
        public static ReturnInfo AsReturnInfo(this ErrorCodeType errorCodeType, int index)
        {
            return new ReturnInfo
                   {
                       ErrorCodeType = errorCodeType, ErrorCode = (int) errorCodeType, ErrorText = errorCodeType.ToString(), Index = index
                   };
        }

        /// <summary>
        ///     Converts an errorCodeType to an returninfo for easier interpretability of messages
        /// </summary>
        /// <param name="errorCodeType">The error code to transform</param>
        /// <returns>Returns a returninfo generated from the errorCodeType with a custom error message</returns>
        public static ReturnInfo AsReturnInfo(this ErrorCodeType errorCodeType, string msg)
        {
            var ret = errorCodeType.AsReturnInfo();
            // A null or empty msg keeps the enum name as the error text.
            if (!string.IsNullOrEmpty(msg)) ret.ErrorText = msg;
            return ret;
        }

        /// <summary>
        ///     Converts an errorCodeType to an returninfo for easier interpretability of messages
        /// </summary>
        /// <param name="errorCodeType">The error code to transform</param>
        /// <returns>Returns a returninfo generated from the errorCodeType with a custom error message and index added</returns>
        public static ReturnInfo AsReturnInfo(this ErrorCodeType errorCodeType, int index, string msg)
        {
            var ret = errorCodeType.AsReturnInfo(index);
            if (!string.IsNullOrEmpty(msg)) ret.ErrorText = msg;
            return ret;
        }

        /// <summary>
        ///     Get the values in the registry under the specified base key and registry subkey path
        /// </summary>
        /// <param name="baseKey">The Hiveid</param>
        /// <param name="keyPath">The subkeypath to scan</param>
        /// <returns>Returns a list of values or an empty list if no values were found</returns>
        public static List<string> GetRegistryValues(this RegistryHive baseKey, string keyPath)
        {
            var retStr = new List<string>();
            // Matching the OS bitness means that a 32-bit process on a 64-bit OS reads the native
            // view, not the WOW6432Node view.
            var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            using (var baseRegKey = RegistryKey.OpenBaseKey(baseKey, view))
            {
                using (var targKey = baseRegKey.OpenSubKey(keyPath))
                {
                    if (targKey == null)
                    {
                        return retStr;
                    }
                    // Only the value names are returned, not their data. Subkeys are not listed.
                    return targKey.GetValueNames().ToList();
                }
            }
        }

        /// <summary>
        ///     Adds AccessControl.FileSystemRule on the given file
        /// </summary>
        /// <param name="filePath">File absolute path</param>
        /// <param name="account">Target account on which to base permissions</param>
        /// <param name="rights"></param>
        /// <param name="controlType"></param>
        public static void AddFileSecurity(this string filePath, string account, FileSystemRights rights, AccessControlType controlType)
        {
            var fileSecurity = File.GetAccessControl(filePath);
            // The rule is added to the existing rules, so earlier grants and denies stay in
            // effect.
            fileSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));
            File.SetAccessControl(filePath, fileSecurity);
        }

        /// <summary>
        ///     Serializes and dumps file to specified path
        /// </summary>
        /// <param name="serializableData">Class implementing ISerialization</param>
        /// <param name="path">e.g.C:\Program Files\NorsaVex\CVM\Config\notifications.xml </param>
        public static void ToFile(this object serializableData, string path)
        {
            var byteArray = serializableData.ToBytes();
            File.WriteAllBytes(path, byteArray);
        }

        /// <summary>
        ///     Deserializes file from specified path
        /// </summary>
        /// <param name="path">e.g.C:\Program Files\NorsaVex\CVM\Config\notifications.xml </param>
        public static T FromFile<T>(string path)
        {
            var byteArray = File.ReadAllBytes(path);
            return byteArray.ToObj<T>();
        }

        /// <summary>
        ///     Reuts raw SQL query string from IQueryable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string ToTraceString<T>(this IQueryable<T> t)
        {
            var sql = "";
            var query = t as ObjectQuery<T>;
            // A query that is not an ObjectQuery, such as a DbSet or DbQuery, yields an empty
            // string.
            if (query != null) sql = query.ToTraceString();
            return sql;
        }
        
        /// <summary>
        ///     Returns table name for a pasted type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="context"></param>
        /// <returns></returns>
        public static string GetTableName<T>(this DbContext context) where T : class
        {
            return ((IObjectContextAdapter) context).ObjectContext.GetTableName<T>();
        }

        public static string GetTableName<T>(this ObjectContext context) where T : class
        {
            string sql = context.CreateObjectSet<T>().ToTraceString();

            // The table name is parsed from generated SQL such as "FROM [dbo].[X] AS [Extent1]",
            // which gives "[dbo].[X]". A result with no match is an empty string.
            var regex = new Regex("FROM (?<table>.*) AS");
            var match = regex.Match(sql);

            return match.Groups["table"].Value;
        }

        /// <summary>
        ///     Extension method to pick next value from a seted enum
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <returns></returns>
        public static T Next<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argumnent {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[]) Enum.GetValues(src.GetType());
            int j = Array.IndexOf<T>(Arr, src) + 1;
            // The order follows Enum.GetValues, which is sorted by underlying value, and the last
            // member wraps to the first. A value that is not defined gives index -1 + 1 = 0, which
            // returns Arr[0]. With duplicate values, IndexOf finds the first one.
            return (Arr.Length == j) ? Arr[0] : Arr[j];
        }

        /// <summary>
        ///     Extension method to pick previous value from a seted enum
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <returns></returns>
        public static T Prev<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argumnent {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[]) Enum.GetValues(src.GetType());
            int j = Array.IndexOf<T>(Arr, src) - 1;
            // The first member wraps to the last. A value that is not defined gives index -2,
            // which also returns the last member.
            return (j > -1) ? Arr[j] : Arr[Arr.Length - 1];
        }

        /// <summary>
        ///     Extension method for ienumerable to partition collection 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">list to partition</param>
        /// <param name="chunkSize">number of elements per paste</param>
        /// <returns>list of lists</returns>
        public static List<List<T>> Partition<T>(this IEnumerable<T> source, Int32 chunkSize)
        {
            // Groups are consecutive runs; for example, 7 items with a chunk size of 3 become
            // sizes 3, 3 and 1. A chunkSize of 0 throws DivideByZeroException. Empty input returns
            // an empty list.
            return source.Select((x, i) => new {Index = i, Value = x})
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
    }
}
