/*
 * Declares the P/Invoke bindings to the native libssh2 library, plus the constants, enums and
 * structs those calls take and return. The static constructor runs libssh2_init before the first
 * call made through the class. A session is created with session_init_ex, handshaken,
 * authenticated, then opened as SFTP or as a channel, and torn down by sftp_shutdown or
 * channel_free, disconnect_ex, session_free and finally libssh2_exit. Strings and buffers cross as
 * raw pointers with explicit byte lengths, so callers own and pin that memory. Failures come back
 * as negative codes or null handles, with the reason read through last_errno, last_error or
 * sftp_last_error.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Privobex.Agents.Ssh.Libssh2;

internal static partial class NativeMethods
{
    /// <summary>
    /// Every DllImport below resolves against this one name, so all the bindings share a single
    /// loaded library.
    /// </summary>
    private const string NativeLibraryName = "libssh2.so.1"; // Debian's libssh2-1 ships only the versioned name; Mono loads it as given

    /// <summary>
    /// A static constructor runs before the first static method call, so libssh2_init precedes
    /// every binding here; reading a const does not trigger it, because consts are inlined. A flags
    /// value of 0 sets no init options.
    /// </summary>
    static NativeMethods() => libssh2_init(0);

    /// <summary>
    /// File types are multi-bit codes, not single flags, so mask with IFMT and then compare for
    /// equality: 0x81A4 &amp; 0xF000 gives 0x8000, a regular file. A plain bit test misreads, since
    /// IFBLK 0x6000 shares bits with IFDIR and IFCHR.
    /// </summary>
    public const int LIBSSH2_SFTP_S_IFMT   = 0xf000; // type of file mask
    public const int LIBSSH2_SFTP_S_IFIFO  = 0x1000; // named pipe (fifo)
    public const int LIBSSH2_SFTP_S_IFCHR  = 0x2000; // character special
    public const int LIBSSH2_SFTP_S_IFDIR  = 0x4000; // directory
    public const int LIBSSH2_SFTP_S_IFBLK  = 0x6000; // block special
    public const int LIBSSH2_SFTP_S_IFREG  = 0x8000; // regular file
    public const int LIBSSH2_SFTP_S_IFLNK  = 0xA000; // symlink
    public const int LIBSSH2_SFTP_S_IFSOCK = 0xC000; // socket

    /// <summary><c>libssh2_sftp_stat_ex</c> stat_type: follow symlinks.</summary>
    public const int LIBSSH2_SFTP_STAT = 0;
    /// <summary><c>libssh2_sftp_stat_ex</c> stat_type: stat the link itself.</summary>
    public const int LIBSSH2_SFTP_LSTAT = 1;

    /// <summary><c>libssh2_sftp_stat_ex</c> stat_type: SET the stats instead of getting them.</summary>
    public const int LIBSSH2_SFTP_SETSTAT = 2;

    /// <summary>
    /// Bits in an attribute struct's flags field that mark which fields hold data; for example,
    /// flags 0x5 means only size and permissions are valid, and on a set only the flagged fields
    /// are applied.
    /// </summary>
    public const uint LIBSSH2_SFTP_ATTR_SIZE        = 0x00000001;
    public const uint LIBSSH2_SFTP_ATTR_UIDGID      = 0x00000002;
    public const uint LIBSSH2_SFTP_ATTR_PERMISSIONS = 0x00000004;
    public const uint LIBSSH2_SFTP_ATTR_ACMODTIME   = 0x00000008;
    public const uint LIBSSH2_SFTP_ATTR_EXTENDED    = 0x80000000;

    /// <summary>
    /// 2 * 1024 * 1024 is 2097152 bytes; these hold the same values as
    /// LIBSSH2_CHANNEL_WINDOW_DEFAULT and LIBSSH2_CHANNEL_PACKET_DEFAULT further down.
    /// </summary>
    public const uint CHANNEL_WINDOW_DEFAULT = 2 * 1024 * 1024;
    public const uint CHANNEL_PACKET_DEFAULT = 32768;

    /// <summary><c>libssh2_session_block_directions</c> inbound bit (<c>LIBSSH2_SESSION_BLOCK_INBOUND</c>).</summary>
    public const int SESSION_BLOCK_INBOUND = 1;

    /// <summary><c>libssh2_session_block_directions</c> outbound bit (<c>LIBSSH2_SESSION_BLOCK_OUTBOUND</c>).</summary>
    public const int SESSION_BLOCK_OUTBOUND = 2;

    /// <summary>
    /// Selects the digest that libssh2_hostkey_hash returns: MD5 gives 16 raw bytes and SHA1 gives
    /// 20, with no terminator, so the caller reads exactly that many.
    /// </summary>
    public enum HostKeyHash : int
    {
        MD5  = 1,
        SHA1 = 2,
    }

    /// <summary>
    /// sftp.h's <c>SSH_FXF_*</c> open-flag bits.
    /// </summary>
    [Flags]
    public enum SftpFxf : int
    {
        /// <summary>
        /// Bits are ORed together; Write | Create | Truncate is 0x02 | 0x08 | 0x10 = 0x1A.
        /// </summary>
        Clear     = 0x00000000,
        Read      = 0x00000001,
        Write     = 0x00000002,
        Append    = 0x00000004,
        Create    = 0x00000008,
        Truncate  = 0x00000010,
        Exists = 0x00000020,
    }

    /// <summary>
    /// Reasons to disconnect (<c>SSH_DISCONNECT_*</c>).
    /// </summary>
    public enum DisconnectReason : int
    {
        /// <summary>
        /// Numeric codes are sent on the wire as the disconnect reason, so each value must stay as
        /// listed.
        /// </summary>
        HostNotAllowedToConnect     = 1,
        ProtocolError               = 2,
        KeyExchangeFailed           = 3,
        Reserved                    = 4,
        MacError                    = 5,
        CompressionError            = 6,
        ServiceNotAvailable         = 7,
        ProtocolVersionNotSupported = 8,
        HostKeyNotVerifiable        = 9,
        ConnectionLost              = 10,
        ByApplication               = 11,
        TooManyConnections          = 12,
        AuthCancelledByUser         = 13,
        NoMoreAuthMethodsAvailable  = 14,
        IllegalUserName             = 15,
    }

    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_init(int flags);

    /// <summary>
    /// Zero allocator pointers make libssh2 use its default allocator; a zero return means no
    /// session was created.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint libssh2_session_init_ex(nint myalloc, nint myfree, nint myrealloc, nint context);

    /// <summary>
    /// With blocking set to 0, calls that would wait return LIBSSH2_ERROR_EAGAIN instead;
    /// libssh2_session_block_directions then tells which socket direction to wait on before
    /// retrying.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void libssh2_session_set_blocking(nint session, int blocking);
    
    /// <summary>
    /// socket is the native socket descriptor widened to nint; the handshake must finish before any
    /// authentication call.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_session_handshake(nint session, nint socket);

    /// <summary>
    /// The returned pointer refers to memory owned by the session and is zero when no hash is
    /// available.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint libssh2_hostkey_hash(nint session, HostKeyHash hash_type);

    /// <summary>
    /// Returns a pointer to a comma-separated list of accepted methods, or zero; username_len is a
    /// byte count.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint libssh2_userauth_list(nint session, nint user_name, uint username_len);

    /// <summary>
    /// Both lengths are byte counts, so the strings need no terminator; a zero passwd_change_cb
    /// registers no callback.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_userauth_password_ex(
        nint session,
        nint username, uint username_len,
        nint password, uint password_len,
        nint passwd_change_cb);

    /// <summary>
    /// The length parameters are nint because the native side takes size_t; the key data is passed
    /// in memory rather than as file paths.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_userauth_publickey_frommemory(
        nint session,
        nint username, nint username_len,
        nint publickeydata, nint publickeydata_len,
        nint privatekeydata, nint privatekeydata_len,
        nint passphrase);

    /// <summary>
    /// Returns the SFTP session pointer that every libssh2_sftp_* call below takes, or zero on
    /// failure; in nonblocking mode a zero with last_errno -37 means retry.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint libssh2_sftp_init(nint session);

    /// <summary>
    /// Use 0 for <paramref name="mode"/> when the flags do not include <see cref="SftpFxf.Create"/>.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint libssh2_sftp_open_ex(nint sftp, nint filename, uint filename_len, SftpFxf flags, int mode, int open_type);
    
    /// <summary>
    /// Returns the server's SFTP status code, which is meaningful after a call has returned
    /// LIBSSH2_ERROR_SFTP_PROTOCOL (-31).
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint libssh2_sftp_last_error(nint sftp);

    /// <summary>
    /// Returns the count of bytes read, 0 at end of file, or a negative error code.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint libssh2_sftp_read(nint handle, nint buffer, nint buffer_maxlen);

    /// <summary>
    /// A positive result can be less than count, so the remaining bytes must be passed again from
    /// the new offset.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint libssh2_sftp_write(nint handle, nint buffer, nint count);

    /// <summary>
    /// Closes file handles and directory handles alike.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_close_handle(nint handle);

    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_unlink_ex(nint sftp, nint filename, uint filename_len);

    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_close(nint handle);

    /// <summary>
    /// description and lang are null-terminated C strings; disconnecting belongs before
    /// libssh2_session_free.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_session_disconnect_ex(nint session, DisconnectReason reason, nint description, nint lang);

    /// <summary>
    /// Frees the session; SFTP sessions and channels opened on it are shut down or freed first.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_session_free(nint session);

    /// <summary>
    /// Releases what libssh2_init set up, after every session has been freed.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void libssh2_exit();

    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_shutdown(nint sftp);

    /// <summary>
    /// <paramref name="setstat"/>: 0 gets the attributes, nonzero sets them from the struct provided.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_fstat_ex(nint handle, nint attrs, int setstat);

    /// <summary>
    /// Offsets are 64-bit byte positions within the file handle.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern long libssh2_sftp_tell64(nint handle);

    /// <summary>
    /// Moves the handle's position, so the next read or write starts at offset.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void libssh2_sftp_seek64(nint handle, long offset);

    /// <summary>
    /// Writes the entry name into buffer and returns its length, 0 when the directory has no more
    /// entries, or a negative code; attrs points to the native attribute struct.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_readdir_ex(nint handle, nint buffer, nint buffer_maxlen, nint longentry, nint longentry_maxlen, nint attrs);

    /// <summary>
    /// flags takes bits such as LIBSSH2_SFTP_RENAME_OVERWRITE; the lengths are byte counts of the
    /// two paths.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_rename_ex(nint sftp, nint source_filename, uint source_filename_len, nint dest_filename, uint dest_filename_len, int flags);

    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_rmdir_ex(nint sftp, nint path, uint path_len);

    /// <summary>
    /// mode holds permission bits, for example octal 755, which is 0x1ED.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_mkdir_ex(nint sftp, nint path, uint path_len, int mode);

    /// <summary>
    /// <paramref name="stat_type"/> <see cref="LIBSSH2_SFTP_STAT"/> or <see cref="LIBSSH2_SFTP_LSTAT"/>.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_stat_ex(nint sftp, nint path, uint path_len, int stat_type, nint attrs);

    /// <summary>
    /// <paramref name="varname"/> and <paramref name="value"/> are strings of the size implied by their adjacent length parameter.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_channel_setenv_ex(nint channel, nint varname, uint varname_len, nint value, uint value_len);

    /// <summary>
    /// Frees the channel; libssh2_channel_wait_closed runs first so that exit status and signal
    /// have arrived.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_channel_free(nint channel);

    /// <summary>
    /// Returns a bitmask over <see cref="SESSION_BLOCK_INBOUND"/> and <see cref="SESSION_BLOCK_OUTBOUND"/>,
    /// indicating what directions a blocked call is waiting on.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_session_block_directions(nint session);

    /// <summary>
    /// Returns the most recent error code on the session, for example -37 after a nonblocking call
    /// stalled.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_session_last_errno(nint session);

    /// <summary>
    /// With want_buf 0, errmsg points into session-owned memory and must not be freed; errmsg_len
    /// is its byte length.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_session_last_error(nint session, out nint errmsg, out int errmsg_len, int want_buf);

    /// <summary>
    /// stream_id 0 is the channel's main data and 1 is extended data such as stderr; returns bytes
    /// read, 0, or a negative code.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_channel_read_ex(nint channel, int stream_id, nint buf, nint buflen);

    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_channel_write_ex(nint channel, int stream_id, nint buf, nint buflen);

    /// <summary>
    /// Returns nonzero once the remote side has sent EOF.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_channel_eof(nint channel);

    /// <summary>
    /// The status is reported before the channel closes, so it is read after
    /// libssh2_channel_wait_closed.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_channel_get_exit_status(nint channel);

    /// <summary>
    /// Gives the length of the name of the signal that ended the remote command, or 0 when none
    /// was reported (then the exit status holds 0); with a null exitsignal nothing is allocated.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_channel_get_exit_signal(nint channel, nint exitsignal, out nint exitsignal_len, nint errmsg, nint errmsg_len, nint langtag, nint langtag_len);

    /// <summary>
    /// Tells the remote command that no more input will come on the channel.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_channel_send_eof(nint channel);

    /// <summary>After EOF, reads until the remote side closes the channel (its exit status comes before that).</summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_channel_wait_closed(nint channel);

    /// <summary><paramref name="channel_type"/> is a UTF-8 string, NOT null-terminated, of the size given by the adjacent length parameter.</summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static unsafe extern nint libssh2_channel_open_ex(nint session, byte* channel_type, uint channel_type_len, uint window_size, uint packet_size, nint message, uint message_len);

    /// <summary><paramref name="request"/> is a UTF-8 string, NOT null-terminated, of the size given by the adjacent length parameter.</summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static unsafe extern int libssh2_channel_process_startup(nint channel, byte* request, uint request_len, nint message, uint message_len);

    /// <summary>Error codes returned by libssh2 calls (libssh2.h <c>LIBSSH2_ERROR_*</c>).</summary>
    public const int LIBSSH2_ERROR_SFTP_PROTOCOL = -31;
    /// <summary>
    /// Nonblocking calls that return int yield this code; those that return a pointer yield zero
    /// and leave this value in libssh2_session_last_errno.
    /// </summary>
    public const int LIBSSH2_ERROR_EAGAIN = -37;

    /// <summary><c>libssh2_sftp_open_ex</c> open_type: a directory handle.</summary>
    public const int LIBSSH2_SFTP_OPENDIR = 1;
    /// <summary><c>libssh2_sftp_rename_ex</c> flag: replace an existing target.</summary>
    public const int LIBSSH2_SFTP_RENAME_OVERWRITE = 0x00000001;

    /// <summary>libssh2.h's defaults for <c>libssh2_channel_open_ex</c>.</summary>
    public const uint LIBSSH2_CHANNEL_WINDOW_DEFAULT = 2 * 1024 * 1024;
    public const uint LIBSSH2_CHANNEL_PACKET_DEFAULT = 32768;

    /// <summary>
    /// Mirrors the error constants so that return codes can be compared as enum values.
    /// </summary>
    public enum LibSsh2ErrorCodes : int
    {
        SftpProtocol = LIBSSH2_ERROR_SFTP_PROTOCOL,
        Again = LIBSSH2_ERROR_EAGAIN,
    }

    /// <summary><c>libssh2_sftp_fstat_ex</c> setstat argument.</summary>
    public enum FsStat : int
    {
        /// <summary>
        /// Any nonzero setstat sets attributes, so SetStat = 1 suffices.
        /// </summary>
        GetStat = 0,
        SetStat = 1,
    }

    /// <summary>Bits of the attribute structs' flags field, as an enum.</summary>
    [Flags]
    public enum FileFlag : uint
    {
        /// <summary>
        /// Same bit values as the LIBSSH2_SFTP_ATTR_* constants; the extended bit has no member
        /// here.
        /// </summary>
        Size = LIBSSH2_SFTP_ATTR_SIZE,
        UidGid = LIBSSH2_SFTP_ATTR_UIDGID,
        Permissions = LIBSSH2_SFTP_ATTR_PERMISSIONS,
        AcModTime = LIBSSH2_SFTP_ATTR_ACMODTIME,
    }

    /// <summary>
    /// Binds the same native function as the int overload above; the enum marshals as its
    /// underlying int.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int libssh2_sftp_fstat_ex(nint handle, nint attrs, FsStat setstat);

    /// <summary>String forms of the channel calls, as their callers pass the channel type and request names.</summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern nint libssh2_channel_open_ex(nint session, [MarshalAs(UnmanagedType.LPStr)] string channel_type, uint channel_type_len, uint window_size, uint packet_size, nint message, uint message_len);

    /// <summary>
    /// The marshaller passes a null-terminated copy of the string, and the length must be its byte
    /// count; for the request "exec" that is 4.
    /// </summary>
    [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int libssh2_channel_process_startup(nint channel, [MarshalAs(UnmanagedType.LPStr)] string request, uint request_len, nint message, uint message_len);

    #region Extra structs

    /// <summary>
    /// Mirrors the native attribute struct on 64-bit Linux, where each field sits in an 8-byte
    /// slot; each uint reads the low 4 bytes of its slot, which matches on little-endian, and with
    /// the last field at 48 the struct marshals to 56 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct SFTP_ATTRIBUTES_LINUX
    {
        [FieldOffset(0)] public uint flags;
        [FieldOffset(8)] public long filesize;
        [FieldOffset(16)] public uint uid;
        [FieldOffset(24)] public uint gid;
        [FieldOffset(32)] public uint permissions;
        [FieldOffset(40)] public uint atime;
        [FieldOffset(48)] public uint mtime;

        /// <summary>
        /// Copies field by field into the sequential struct for managed use; no flag bits are
        /// checked, so callers test flags before trusting a field.
        /// </summary>
        public static implicit operator SFTP_ATTRIBUTES(SFTP_ATTRIBUTES_LINUX a) => new()
        {
            flags = a.flags,
            filesize = a.filesize,
            uid = a.uid,
            gid = a.gid,
            permissions = a.permissions,
            atime = a.atime,
            mtime = a.mtime
        };
    }


    /// <summary>
    /// Managed carrier for attributes, usually filled from SFTP_ATTRIBUTES_LINUX through its
    /// implicit conversion.
    /// </summary>
    public struct SFTP_ATTRIBUTES
    {
        public uint flags;
        public long filesize;
        public uint uid;
        public uint gid;
        public uint permissions;
        public uint atime;
        public uint mtime;
    }
    #endregion
}
