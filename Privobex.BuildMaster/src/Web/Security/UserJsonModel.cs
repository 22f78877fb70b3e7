/*
 * Carries a user's name, display name, email, password material and group names as JSON, and
 * leaves null members out when it is serialized. It is built from a user row and that user's group
 * rows, optionally without the stored password and salt bytes. ValidateForImport checks an
 * imported instance and requires exactly one of a plain password or password bytes. Equality
 * compares the name, group membership, byte contents, display name and email, and the hash uses
 * only the user name.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.Security
{
    using Users = Privobex.BuildMaster.Data.Tables.Users; // the product namespace Users hides the type
    public sealed class UserJsonModel : IEquatable<UserJsonModel>
    {
        public UserJsonModel()
        {
        }
        /// <summary>
        /// With hidePasswordBytes set, both byte properties stay null and are omitted from the
        /// JSON. A null groups sequence leaves Groups null rather than empty. Password is never set
        /// here.
        /// </summary>
        public UserJsonModel(Users u, System.Collections.Generic.IEnumerable<UserGroups> groups, bool hidePasswordBytes = false)
        {
            this.UserName = u.User_Name;
            if (!hidePasswordBytes)
            {
                this.PasswordBytes = u.Password_Bytes;
                this.SaltBytes = u.Salt_Bytes;
            }
            this.DisplayName = u.Display_Name;
            this.EmailAddress = u.Email_Address;
            this.Groups = groups?.Select(g => g.Group_Name).ToArray();
        }

        [JsonProperty("userName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string UserName { get; set; }
        [JsonProperty("displayName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string DisplayName { get; set; }
        [JsonProperty("emailAddress", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string EmailAddress { get; set; }
        [JsonProperty("password", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Password { get; set; }
        [JsonProperty("passwordBytes", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public byte[] PasswordBytes { get; set; }
        [JsonProperty("saltBytes", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public byte[] SaltBytes { get; set; }
        [JsonProperty("groups", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string[] Groups { get; set; }

        /// <summary>
        /// The reference check comes first, so the same instance, or two nulls, is equal before
        /// InternalEquals checks the name and groups.
        /// </summary>
        public static bool Equals(UserJsonModel user1, UserJsonModel user2)
        {
            if (object.ReferenceEquals(user1, user2)) return true;
            if (!InternalEquals(user1, user2)) return false;
            if (user1.UserName != user2.UserName) return false;
            // Byte arrays are compared by content, so two separately deserialized users with
            // identical hashes are equal.
            if (!BytesEqual(user1.PasswordBytes, user2.PasswordBytes)) return false;
            if (!BytesEqual(user1.SaltBytes, user2.SaltBytes)) return false;
            if (user1.DisplayName != user2.DisplayName) return false;
            if (user1.EmailAddress != user2.EmailAddress) return false;
            
            int groupsLength = user1.Groups?.Length ?? 0;
            if (groupsLength != (user2.Groups?.Length ?? 0)) return false;
            // Intersect yields distinct names, so a groups array with a repeated name fails
            // against an array of the same length.
            if (groupsLength > 0 && user1.Groups.Intersect(user2.Groups).Count() != groupsLength) return false;
            
            return true;
        }
        /// <summary>
        /// Two null arrays are equal, and a null array never equals a non-null one. Otherwise the
        /// contents are compared byte by byte.
        /// </summary>
        private static bool BytesEqual(byte[] a, byte[] b) => a == null || b == null ? a == b : a.SequenceEqual(b);
        public bool Equals(UserJsonModel other) => UserJsonModel.Equals(this, other);
        public override bool Equals(object obj) => this.Equals(obj as UserJsonModel);
        public override int GetHashCode() => this.UserName?.GetHashCode() ?? 0;

        public void ValidateForImport()
        {
            if (string.IsNullOrWhiteSpace(this.UserName)) throw new InvalidOperationException("Missing user name property.");
            if (string.IsNullOrWhiteSpace(this.DisplayName)) throw new InvalidOperationException("User " + this.UserName + " must include a display name property.");

            // A whitespace-only Password counts as absent. Password "x" together with
            // PasswordBytes throws, and PasswordBytes without SaltBytes throws. SaltBytes
            // alongside a plain Password passes.
            if (string.IsNullOrWhiteSpace(this.Password) && this.PasswordBytes == null) throw new InvalidOperationException("User " + this.UserName + " must include password or passwordBytes property");
            if (!string.IsNullOrWhiteSpace(this.Password) && this.PasswordBytes != null) throw new InvalidOperationException("User " + this.UserName + " can only include password or passwordBytes property, not both");
            if (this.PasswordBytes != null && this.SaltBytes == null) throw new InvalidOperationException("User " + this.UserName + " when importing with a passwordBytes property, saltBytes must also be set");
        }

        /// <summary>
        /// Group names are compared by case-sensitive membership with order ignored, and a null
        /// Groups array equals an empty one.
        /// </summary>
        internal static bool InternalEquals(UserJsonModel value1, UserJsonModel value2)
        {
            if (object.ReferenceEquals(value1, value2)) return true;
            if (value1 == null || value2 == null) return false;
            if (value1.UserName != value2.UserName) return false;

            int groupsLength = value1.Groups?.Length ?? 0;
            if (groupsLength != (value2.Groups?.Length ?? 0)) return false;
            if (groupsLength > 0)
            {
                foreach (var item in value1.Groups)
                    if (!value2.Groups.Contains(item)) return false;
            }

            return true;
        }
    }
}
