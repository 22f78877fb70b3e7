/*
 * Adapts a build context to the credential and resource resolution contexts. A context that
 * already implements the wanted interface is returned as itself, and any other is wrapped in a
 * small object that carries only its application ID.
 */
using System;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;

namespace Privobex.BuildMaster;

public static class BuildMasterContextExtensions
{
    public static IResourceResolutionContext GetResourceResolutionContext(this IBuildMasterContext buildMasterContext)
    {
        if (buildMasterContext == null)
            throw new ArgumentNullException(nameof(buildMasterContext));
        else if (buildMasterContext is IResourceResolutionContext resourceResolutionContext)
            return resourceResolutionContext;
        else
            return new WrappedContext(buildMasterContext.ApplicationId);
    }
    public static ICredentialResolutionContext GetCredentialResolutionContext(this IBuildMasterContext buildMasterContext)
    {
        if (buildMasterContext == null)
            throw new ArgumentNullException(nameof(buildMasterContext));
        else if (buildMasterContext is ICredentialResolutionContext credentialResolutionContext)
            return credentialResolutionContext;
        else
            return new WrappedContext(buildMasterContext.ApplicationId);
    }
    /// <summary>
    /// Implements both interfaces so either method can return the same wrapper; EnvironmentId is
    /// always null, so credentials resolve with no environment scope.
    /// </summary>
    private sealed class WrappedContext(int? applicationId) : ICredentialResolutionContext, IResourceResolutionContext
    {
        public int? ApplicationId { get; } = applicationId;
        int? ICredentialResolutionContext.EnvironmentId => null;
    }
}
