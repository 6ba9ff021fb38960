/*
 * Holds a user string and a password string, with no behaviour.
 */
namespace beldato.Objects
{
    public class UserPasswordEncryptedDTO
    {
        public string User { get; set; }
        public string Password { get; set; }
    }
}
