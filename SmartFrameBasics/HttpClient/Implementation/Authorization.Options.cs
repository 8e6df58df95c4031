/*
 * Builds an HTTP Basic authorization header value from a stored user name and password. An empty
 * or whitespace user name gives an empty string, so no header text is produced.
 */
using SmartFrame.Basic.HttpClient.Interfaces;
using System;
using System.Text;

namespace SmartFrame.Basic.HttpClient.Implementation
{
    public class BasicAuthorization : IAuthorizationProvider
    {
        #region Fields and counstructor

        string userName = String.Empty;
        string password = String.Empty;

        private BasicAuthorization() { }

        public static IAuthorizationProvider Create(string userName, string password)
        {
            var ret = new BasicAuthorization();
            try
            {
                ret.userName = userName;
                ret.password = password;
            }
            catch
            {
                ret = null;
            }

            return ret;
        }
        #endregion

        public string Text
        {
            get
            {
                if (string.IsNullOrWhiteSpace(userName))
                {
                    return string.Empty;
                }

                // For example user "a" and password "b" give "a:b", whose ASCII bytes encode in
                // Base64 to "YTpi", so Text returns "Basic YTpi".
                var encoded = this.userName + ":" + this.password;

                // Encoding.ASCII turns any character outside ASCII into '?', so such characters do
                // not reach the header as typed.
                var bytes = Encoding.ASCII.GetBytes(encoded);
                var converted = Convert.ToBase64String(bytes);

                return $"Basic {converted}";
            }
        }
    }
}
