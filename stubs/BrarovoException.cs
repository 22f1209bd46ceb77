// Stand-in for the integration server's framework (Brarovo.Framework.Common), which is not to be had.
using System;

namespace Brarovo.Framework.Common
{
    /// <summary>
    /// The framework's own exception type.
    /// </summary>
    public class BrarovoException : Exception
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public BrarovoException(string message)
            : base(message)
        {
        }
    }
}
