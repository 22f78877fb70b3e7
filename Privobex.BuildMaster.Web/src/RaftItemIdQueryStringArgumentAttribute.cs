/*
 * Converts query-string text to a RaftItemId and writes it back with ToString. It can optionally
 * insist that the parsed id has a particular RaftItemType. When the base attribute marks the
 * argument as optional, TryParse is used instead of Parse. A parsed id whose type differs from a
 * configured ItemType is rejected with InvalidOperationException.
 */
using System;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web
{
    /// <summary>
    /// Converts query string argument to a <see cref="RaftItemId"/> object
    /// </summary>
    public sealed class RaftItemIdQueryStringArgumentAttribute : QueryStringArgumentAttribute
    {
        /// <summary>
        /// Stays null until the ItemType setter runs; null means any item type is accepted.
        /// </summary>
        private RaftItemType? itemType;

        public RaftItemIdQueryStringArgumentAttribute() 
        { 
        }

        /// <summary>
        /// Ensures that the <see cref="RaftItemId"/> is for a specific <see cref="RaftItemType"/>
        /// </summary>
        public RaftItemType ItemType 
        {
            // An unset field reads as default(RaftItemType), so the getter cannot tell "unset"
            // from "set to the default"; the type check uses the field, not this getter.
            get { return this.itemType ?? default(RaftItemType); }
            set { this.itemType = value; }
        }

        protected override object ConvertFromString(Type targetType, string value) 
        {
            if (targetType != typeof(RaftItemId))
                throw new InvalidOperationException("Can only convert to a RaftItemId");
            
            // On the optional path the result may be null, which skips the type check below and is
            // returned as is.
            var id = base.IsOptional ? RaftItemId.TryParse(value) : RaftItemId.Parse(value);

            if (id != null && this.itemType != null && this.itemType != id.ItemType)
            {
                throw new InvalidOperationException(string.Format("ItemType must be {0}", this.itemType));
            }

            return id;

        }
        protected override string ConvertToString(object value)
        {
            if (value == null) return null;

            // The cast throws InvalidCastException for any non-null value that is not a
            // RaftItemId.
            return ((RaftItemId)value).ToString();
        }
    }
}
