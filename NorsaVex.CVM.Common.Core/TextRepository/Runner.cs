namespace NorsaVex.CVM.Common.Core.TextRepository
{
    using System.Resources;

    /// <summary>
    /// Provides localized texts from the resources.
    /// </summary>
    public sealed class Runner
    {
        /// <summary>
        /// base name of the resources
        /// </summary>
        private const string ResourceBaseName = "NorsaVex.CVM.Common.Core.TextRepository.Resources";
        
        /// <summary>
        /// field of resource 
        /// </summary>
         private readonly ResourceManager _resourceManager;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Runner"/> class.
        /// </summary>
        public Runner()
        {
            // The base name must match the embedded resource name in this type's assembly.
            _resourceManager = new ResourceManager(ResourceBaseName, GetType().Assembly);
        }
        
        /// <summary>
        /// create local text from key
        /// </summary>
        /// <param name="key">
        /// key
        /// </param>
        /// <returns>
        /// local text
        /// </returns>
        public string GetText(string key)
        {
            // Lookup uses the current UI culture; a missing key returns the key itself, and a null
            // key throws.
            return _resourceManager.GetString(key) ?? key;
        }
        
        /// <summary>
        /// Gets a formatted string from the resources.
        /// </summary>
        /// <param name="key">The key into the table.</param>
        /// <param name="args">The arguments for the format string.</param>
        /// <returns>The formatted string specified by <paramref name="key"/>, or the key if it is not found.</returns>
        public string GetTextFormatString(string key, params object[] args)
        {
            string formatString = this._resourceManager.GetString(key);
            if (formatString != null)
            {
                // Throws FormatException when the text refers to more arguments than given, e.g.
                // "{1}" with one argument.
                return string.Format(formatString, args);
            }

            // Without a resource entry the key is returned unformatted and args are ignored.
            return key;
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static readonly Runner Instance = new Runner();
    }
}
