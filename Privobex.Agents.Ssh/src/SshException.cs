namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// An exception thrown when an ssh operation fails.
    /// </summary>
    public class SshException : Exception
    {
        /// <summary>
        /// Initializes an instance of the <see cref="SshException"/> type.
        /// </summary>
        public SshException()
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="SshException"/> type.
        /// </summary>
        /// <param name="errorCode"></param>
        public SshException(int errorCode)
        {
            // Sets no message, so the default exception text is used.
            this.SshErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="SshException"/> type.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="message"></param>
        public SshException(int errorCode, string message) : base(message)
        {
            // Holds the libssh2 code; SftpException always passes -31 here.
            this.SshErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="SshException"/> type.
        /// </summary>
        /// <param name="message"></param>
        public SshException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="SshException"/> type.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public SshException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Gets the specific libssh2 error code for the exception.
        /// </summary>
        public int SshErrorCode { get; }
    }
}
