/*
 * Agent base that hands out nested agents for isolation or another user and keeps every one it
 * creates. Non-isolated requests reuse an existing non-isolated agent for the same user name,
 * compared ignoring case with null treated as empty; isolated requests always get a new instance.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Security;

namespace Privobex.BuildMaster.Extensibility.Agents.Tcp;

public abstract class PrivobexAgentBase : ConnectingAgent
{
    private ImmutableArray<PrivobexAgentBase> nestedAgents = [];

    public bool Isolated { get; set; }
    public string? UserName { get; set; }
    public SecureString? Password { get; set; }

    public override bool SupportsIsolation => true;
    public override bool SupportsImpersonation => true;

    public override BuildMasterAgent GetNestedAgent(bool isolated, string? userName, SecureString? password)
    {
        if (!isolated)
        {
            // reuse a single "automatic" agent connection for a given user by default (non-isolated)
            if (nestedAgents.FirstOrDefault(a => !a.Isolated && string.Equals(a.UserName ?? string.Empty, userName ?? string.Empty, StringComparison.OrdinalIgnoreCase)) is { } inst)
            {
                return inst;
            }
        }

        var nested = this.CreateNestedInstance(isolated, userName, password);
        // ImmutableArray.Add returns a new array, so the field must be reassigned.
        this.nestedAgents = this.nestedAgents.Add(nested);
        return nested;
    }

    protected abstract PrivobexAgentBase CreateNestedInstance(bool isolated, string? userName, SecureString? password);
}
