/*
 * Turns any sequence into string key/value pairs by applying the key and value selectors to each
 * item, lazily as the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Privobex.Serialization;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal static class AjaxFilterExtensions
    {
        public static IEnumerable<KeyValuePair<string, string>> ToFilterPairs<TSource, TKey, TValue>(this IEnumerable<TSource> source, Func<TSource, TKey> getKey, Func<TSource, TValue> getValue)
        {
            foreach (var item in source)
            {
                var key = getKey(item);
                var value = getValue(item);

                // A null key or value stays null instead of throwing; for example, key 5 with a
                // null value yields ("5", null).
                yield return new KeyValuePair<string, string>((key != null) ? key.ToString() : null, (value != null) ? value.ToString() : null);
            }
        }
    }
}
