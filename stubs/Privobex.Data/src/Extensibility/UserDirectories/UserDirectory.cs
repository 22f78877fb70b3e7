// Replacement for the maker's user directory library: only the members this product calls.
namespace Privobex.Extensibility.UserDirectories;

/// <summary>
/// A source of users and groups that sign-in and privilege checks ask. Also names the built-in
/// principals every directory shares: the anonymous user, the API key user, and the groups
/// everyone and every signed-in user belong to.
/// </summary>
public abstract class UserDirectory : Privobex.Diagnostics.ILogSink
{
    /// <summary>Raised for each message the directory logs (through <see cref="Privobex.Diagnostics.LogSink"/>).</summary>
    public event EventHandler<Privobex.Diagnostics.LogMessageEventArgs> MessageLogged;

    public void Log(Privobex.Diagnostics.IMessage message)
    {
        if (message == null)
            return;

        this.MessageLogged?.Invoke(this, message as Privobex.Diagnostics.LogMessageEventArgs ?? new Privobex.Diagnostics.LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));
    }

    /// <summary>What the directory is, for lists of directories: its display name, or its type name.</summary>
    public virtual Privobex.Documentation.RichDescription GetDescription()
        => new((this.GetType().GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true).FirstOrDefault() as System.ComponentModel.DisplayNameAttribute)?.DisplayName ?? this.GetType().Name);

    public static readonly IUserDirectoryUser AnonymousUser = new SpecialUser("Anonymous", "Anonymous User", "Everyone");
    public static readonly IUserDirectoryUser ApiKeyUser = new SpecialUser("ApiKey", "API Key", "Everyone", "Authenticated Users");
    public static readonly IUserDirectoryGroup EveryoneGroup = new BasicGroupInfo("Everyone");
    public static readonly IUserDirectoryGroup AuthenticatedGroup = new BasicGroupInfo("Authenticated Users");

    public abstract Task<IUserDirectoryUser> TryGetUserAsync(string userName, CancellationToken cancellationToken = default);
    public abstract Task<IUserDirectoryGroup> TryGetGroupAsync(string groupName, CancellationToken cancellationToken = default);
    /// <summary>The user when the password is right; null for an unknown user or a wrong password.</summary>
    public abstract Task<IUserDirectoryUser> TryGetAndValidateUserAsync(string userName, string password, CancellationToken cancellationToken = default);
    public abstract IAsyncEnumerable<IUserDirectoryUser> FindUsersAsync(string searchTerm, CancellationToken cancellationToken = default);
    public abstract IAsyncEnumerable<IUserDirectoryGroup> FindGroupsAsync(string searchTerm, CancellationToken cancellationToken = default);
    public abstract IAsyncEnumerable<IUserDirectoryPrincipal> FindPrincipalsAsync(string searchTerm, CancellationToken cancellationToken = default);
    public abstract IAsyncEnumerable<IUserDirectoryUser> GetGroupMembersAsync(string groupName, CancellationToken cancellationToken = default);
    public IUserDirectoryUser TryGetUser(string userName) => this.TryGetUserAsync(userName).GetAwaiter().GetResult();
    public IUserDirectoryUser TryGetAndValidateUser(string userName, string password) => this.TryGetAndValidateUserAsync(userName, password).GetAwaiter().GetResult();
    /// <summary>The user with the name, else the group with the name; null when the directory knows neither.</summary>
    public IUserDirectoryPrincipal TryGetPrincipal(string principalName)
    {
        if (string.IsNullOrEmpty(principalName))
            return null;

        return (IUserDirectoryPrincipal)this.TryGetUserAsync(principalName).GetAwaiter().GetResult()
            ?? this.TryGetGroupAsync(principalName).GetAwaiter().GetResult();
    }
    /// <summary>
    /// The user named by a web server's logon name ("DOMAIN\user", "user@domain" or "user"); this
    /// directory looks up the bare user name.
    /// </summary>
    public virtual async ValueTask<IUserDirectoryUser> TryParseLogonUserAsync(string logonUser, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(logonUser))
            return null;

        var name = logonUser;
        var slash = name.LastIndexOf('\\');
        if (slash >= 0)
            name = name.Substring(slash + 1);
        var at = name.IndexOf('@');
        if (at > 0)
            name = name.Substring(0, at);

        return await this.TryGetUserAsync(name, cancellationToken).ConfigureAwait(false);
    }

    private sealed class SpecialUser(string name, string displayName, params string[] groups) : BasicUserInfo(name, displayName, null, groups)
    {
    }
}
