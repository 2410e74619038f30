/*
 * Holds a token string, its id, its expiry as unparsed text, and a received DateTime.
 */
using System;

namespace lib.Security
{
    public class JwtToken
    {
        public string id { get; set; }
        public string auth_token { get; set; }
        public string expires_in { get; set; }
        public DateTime received_date { get; set; }
    }
}
