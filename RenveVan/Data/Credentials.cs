/*
 * Carries a username and password pair as plain string properties.
 */
namespace RenveVan.Data
{
    public class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
