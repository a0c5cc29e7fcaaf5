/*
 * Decodes the parameter of a Basic Authorization header into a claims identity of type "Basic".
 * Parse checks the scheme, decodes the Base64 UTF-8 text and splits it at ':' into a name and a
 * second part. The second part becomes the additional_bvms_info claim and is not checked as a
 * password. Each malformed input is reported as a FormatException, which the Basic handler rewraps
 * as an AuthenticationException.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Utilities
{
    internal static class BasicAuthenticationClaimsIdentityParser
    {
        public static ClaimsIdentity Parse(AuthenticationHeaderValue authenticationHeaderValue)
        {
            if (authenticationHeaderValue == null)
                throw new ArgumentNullException(nameof(authenticationHeaderValue));

            if (!"Basic".Equals(authenticationHeaderValue.Scheme, StringComparison.OrdinalIgnoreCase)) // It is expected that the "Authorization" header starts with the "Basic" prefix.
                throw new FormatException("Wrong authentication scheme");

            // A missing parameter becomes an empty string, which decodes to empty text and then
            // fails the split check.
            var (userName, additionalBvmsInfo) = DecodeUserNamePasswordTupleFromBase64String(authenticationHeaderValue.Parameter ?? string.Empty);

            // An empty name fails even when the split succeeds, for example ":info".
            if (string.IsNullOrWhiteSpace(userName))
                throw new FormatException($"Value '{nameof(userName)}' must not be empty or whitespace");

            return new ClaimsIdentity(new[]
                {
                    new Claim(ClaimTypes.Name, userName),
                    new Claim("additional_bvms_info", additionalBvmsInfo)
                },
                "Basic");
        }

        /// <summary>
        /// Example: text "user:info" after decoding gives ("user", "info").
        /// </summary>
        internal static (string UserName, string AdditionalBvmsInfo) DecodeUserNamePasswordTupleFromBase64String(string base64String)
        {
            string credentials;
            // FromBase64String throws FormatException on invalid Base64; both caught exception
            // types are rewrapped with one message.
            try
            {
                var inputAsBytes = Convert.FromBase64String(base64String);
                credentials = Encoding.UTF8.GetString(inputAsBytes);
            }
            catch (ArgumentException)
            {
                throw new FormatException("Basic credentials have wrong format (expected: <username>:<password>)");
            }
            catch (FormatException)
            {
                throw new FormatException("Basic credentials have wrong format (expected: <username>:<password>)");
            }

            // Splitting on every ':' rejects text with no colon, and also text such as "a:b:c"
            // that splits into three parts.
            var credentialSplit = credentials.Split(':');
            if (credentialSplit.Length != 2)
                throw new FormatException("Basic credentials have wrong format (expected: <username>:<password>)");

            var userName = credentialSplit[0];
            var additionalBvmsInfo = credentialSplit[1];
            return (userName, additionalBvmsInfo);
        }
    }
}
