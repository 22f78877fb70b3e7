/*
 * Carries two strings to event handlers: the value now selected and the value read from the query
 * string, both read-only after construction.
 */
using System;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class QueryStringArgumentChangedEventArgs : EventArgs
    {
        public QueryStringArgumentChangedEventArgs(string selectedValue, string queryStringValue)
        {
            this.SelectedValue = selectedValue;
            this.QueryStringValue = queryStringValue;
        }

        public string SelectedValue { get; }
        public string QueryStringValue { get; }
    }
}
