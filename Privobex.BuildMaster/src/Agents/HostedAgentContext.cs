/*
 * Builds one lazily created context holding the agent core assembly's version and the extension
 * files directly inside the configured extensions directory. The first read of Instance runs the
 * constructor, which lists that directory without recursion, drops hidden files, keeps names
 * ending in ".bmx" in any letter case, and stores the result as a read-only array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Files;
using static Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Agents
{
    public sealed class HostedAgentContext : IHostedAgentContext
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so concurrent first reads build one context; the
        /// file list is never rescanned later.
        /// </summary>
        private static readonly Lazy<HostedAgentContext> instance = new Lazy<HostedAgentContext>(() => new HostedAgentContext());

        private HostedAgentContext()
        {
            this.CoreVersion = typeof(AgentBase).Assembly.GetName().Version;
            var rootEntry = Util.Files.GetDirectoryEntry(new GetDirectoryEntryCommand
            {
                Path = CoreExConfig.ExtensionsPath,
                IncludeRootPath = true,
                Recurse = false
            });

            // A null Files collection becomes an empty array, so ExtensionFiles is empty rather
            // than null.
            var rootChildren = rootEntry.Entry.Files ?? new ExtendedFileEntryInfo[0];

            this.ExtensionFiles = Array.AsReadOnly(
                rootChildren
                .Select(f => new { fi = f, fx = (ExtendedFileEntryInfo)f })
                .Where(a => (a.fx.Attributes & FileAttributes.Hidden) == 0 && a.fi.Name.EndsWith(".bmx", StringComparison.OrdinalIgnoreCase))
                .Select(a => a.fx)
                .ToArray()
            );
        }

        public static HostedAgentContext Instance
        {
            get { return instance.Value; }
        }

        public Version CoreVersion { get; private set; }
        public IEnumerable<ExtendedFileEntryInfo> ExtensionFiles { get; private set; }
    }
}
