// Stand-in for the program's login service contracts (Sage.PL.Users.Interfaces): the logged-on user and the log-off event.
using System.ComponentModel;
using Sage.PL.Users.Interfaces.DTO;

namespace Sage.PL.Users.Interfaces.Services
{
    public interface ILoginService2
    {
        event CancelEventHandler UserLoggingOff;
        bool IsUserLoggedOn();
        User CurrentUser { get; }
        string GetUserToken();
    }
}

namespace Sage.PL.Users.Interfaces.DTO
{
    public enum AuthenticationMode { PasswordAuthentication, WindowsAuthentication }

    public class User
    {
        public string Login { get; set; }
        public AuthenticationMode Authentication { get; set; }
    }
}
