/*
 * Invalidates the user web context cache, then removes every cached entry whose key starts with
 * "AppNav.".
 */
using System;
using System.Collections.Generic;
using System.Web;
using Privobex.BuildMaster.Web.Security;
using System.Collections;
using System.Web.Caching;
using System.Security.Principal;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication
{
    internal static class WebCache
    {
        public static void ResetApplicationNavigationCache(this HttpContext context)
        {
            WebUserContext.InvalidateCache();

            var cache = context.Cache;
            // Matching keys are collected first and removed in a second loop, so the cache is not
            // changed while it is being enumerated.
            List<string> deleteKeys = new List<string>();
            foreach (DictionaryEntry cacheEntry in cache)
            {
                string key = cacheEntry.Key.ToString();
                if (key.StartsWith("AppNav."))
                    deleteKeys.Add(key);
            }

            foreach (var key in deleteKeys)
                cache.Remove(key);
        }
    }
}
