using Privobex.Agents.Ssh.Libssh2;

namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// An exception thrown when an sftp operation fails.
    /// </summary>
    public class SftpException : SshException
    {
        /// <summary>
        /// Initializes an instance of the <see cref="SftpException"/> type.
        /// </summary>
        public SftpException() : base(NativeMethods.LIBSSH2_ERROR_SFTP_PROTOCOL)
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="SftpException"/> type.
        /// </summary>
        /// <param name="errorCode"></param>
        public SftpException(int errorCode) : base(NativeMethods.LIBSSH2_ERROR_SFTP_PROTOCOL)
        {
            // The base SSH code is always -31; the SFTP status code is kept separately here.
            this.SftpErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="SftpException"/> type.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="message"></param>
        public SftpException(int errorCode, string message) : base(NativeMethods.LIBSSH2_ERROR_SFTP_PROTOCOL, message)
        {
            // The SshErrorCode stays -31 whatever SFTP status is passed.
            this.SftpErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="SftpException"/> type.
        /// </summary>
        /// <param name="message"></param>
        public SftpException(string message) : base(NativeMethods.LIBSSH2_ERROR_SFTP_PROTOCOL, message)
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="SftpException"/> type.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public SftpException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Gets the specific SFTP error code for the exception.
        /// </summary>
        public int SftpErrorCode { get; }
    }
}
