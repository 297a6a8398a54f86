/*
 * Turns a list of KeyValuePairSeriable entries into a Dictionary<string, string>, one entry per
 * pair.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using NorsaVex.CVM.Common.Core.Tools;
using Unity;

namespace NorsaVex.CVM.Common.Core.Configuration
{
    public static class OpcExportConfigurationExtension
    {
        public static Dictionary<string, string> ToDictionary(this List<KeyValuePairSeriable<string, string>> serializableDict)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (var item in serializableDict)
            {
                // Add throws ArgumentException on a repeated key, so the list must not hold one
                // key twice.
                dictionary.Add(item.Key, item.Value);
            }

            return dictionary;
        }
    }
}
