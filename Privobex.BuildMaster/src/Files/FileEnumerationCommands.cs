/*
 * Two serializable classes describe a directory lookup: GetDirectoryEntryCommand holds the
 * request, and GetDirectoryEntryResult holds the entry found together with the exceptions gathered
 * while reading it.
 */
using System;
using System.IO;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Files;

namespace Privobex.BuildMaster.Files
{
    [Serializable]
    public sealed class GetDirectoryEntryCommand
    {
        public GetDirectoryEntryCommand()
        {
        }

        public string Path { get; set; }
        public bool Recurse { get; set; }
        public bool IncludeRootPath { get; set; }

        /// <summary>
        /// Gives an empty string rather than null when Path has not been set.
        /// </summary>
        public override string ToString() => this.Path ?? string.Empty;
    }

    [Serializable]
    public sealed class GetDirectoryEntryResult
    {
        public GetDirectoryEntryResult(DirectoryEntryInfo entry, Exception[] exceptions)
        {
            this.Entry = entry;
            this.Exceptions = exceptions;
        }

        public DirectoryEntryInfo Entry { get; private set; }
        public Exception[] Exceptions { get; private set; }

        public override string ToString()
        {
            // The entry's text comes first; with no entry the first exception's message is used,
            // and with neither, or with an empty exceptions array, the result is an empty string.
            if (this.Entry != null)
                return this.Entry.ToString();
            else if (this.Exceptions != null && this.Exceptions.Length != 0)
                return this.Exceptions[0].Message;
            else
                return string.Empty;
        }
    }
}
