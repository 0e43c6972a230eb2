/*
 * Holds a user's account, contact and session fields plus a free-form property bag. ScriptableType
 * lets the browser's script bridge see the type. The static Global field holds the current user,
 * which AutoAuthenticator sets after a successful sign-in.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Browser;

namespace Obnoria.Data
{
    [ScriptableType]
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Nickname { get; set; }
        public string LowSecurityToken { get; set; }
        public string Token { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Birthdate { get; set; }
        public string SocialSecurityNumber { get; set; }
        public int Gender { get; set; }
        public Dictionary<string, object> Properties { get; set; }

        public static User Global;

        public User()
        {
            // Created empty so callers can add entries without a null check.
            this.Properties = new Dictionary<string, object>();
        }
    }
}
