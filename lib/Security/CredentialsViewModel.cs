/*
 * Holds a user name and password as plain strings.
 */
namespace lib.Security
{
    public class CredentialsViewModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
