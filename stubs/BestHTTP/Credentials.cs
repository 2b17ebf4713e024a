// Stand-in for the BestHTTP client library's credentials (user name and password for a request).
namespace BestHTTP.Authentication
{
    public class Credentials
    {
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public Credentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }
    }
}
