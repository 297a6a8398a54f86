/*
 * Turns a UTF-8 text file at a fixed path into pairs of machine-state number and long name. A
 * missing file gives an empty collection. The file is read through an IFile taken from the Unity
 * container.
 */
#region

using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using NorsaVex.Common.Core.Interfaces;
using NorsaVex.CVM.Common.Core.Interfaces;
using Unity;

#endregion

namespace NorsaVex.CVM.Common.Core.Tools
{
    /// <summary>
    ///     Reads configured machine state names from the machine state names configuration file
    /// </summary>
    public class MachineStateNamesReader : IMachineStateNamesReader
    {
        private IUnityContainer container;

        private IFile FileProvider
        {
            // Resolved on every access, so the Exists and ReadAllText calls can each get a
            // separate instance.
            get { return container.Resolve<IFile>(); }
        }

        public MachineStateNamesReader(IUnityContainer container)
        {
            this.container = container;
        }

        public IEnumerable<KeyValuePair<int, string>> ReadConfiguredMachineStateNames()
        {
            var names = new Dictionary<int, string>();
            if (!FileProvider.Exists(GlobalConstants.PathToMachineStateNamesConfiguration)) return names;

            var content = FileProvider.ReadAllText(GlobalConstants.PathToMachineStateNamesConfiguration, Encoding.UTF8);
            var regex = new Regex("(?<msnum>[0-6]): +\"(?<mslong>.+)\", +\"(?<msshort>(.*))\"");
            foreach (Match match in regex.Matches(content))
            {
                var longName = match.Groups["mslong"].ToString();
                int stateNumber;
                // The parse can't fail because msnum is one digit. A repeated number overwrites
                // the earlier name, and the short name is dropped.
                if (int.TryParse(match.Groups["msnum"].ToString(), out stateNumber)) names[stateNumber] = longName;
            }
            return names;
        }
    }
}
