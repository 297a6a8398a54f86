namespace NorsaVex.CVM.Common.Core.Exceptions
{
    #region Using

    using System;

    #endregion
    
    /// <summary>
    /// The module loading exception.
    /// </summary>
    public class ModuleLoadingException : Exception
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLoadingException"/> class.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="innerException">
        /// The inner exception.
        /// </param>
        public ModuleLoadingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
