/*
 * A named identity that also carries the password, and reports itself authenticated only when the
 * given flag is set and the base identity, which needs a non-empty name, agrees.
 */
using System.Security.Principal;

namespace SYRATO.Jps2Access.Executables.Server.Service
{
    public class CustomIdentity : GenericIdentity
    {
        private readonly bool _isAuthenticated;

        public CustomIdentity(string userName, string password, bool isAuthenticated, string authenticationType)
            : base(userName, authenticationType)
        {
            Password = password;
            _isAuthenticated = isAuthenticated;
        }

        public override bool IsAuthenticated => _isAuthenticated && base.IsAuthenticated;

        public string Password { get; private set; }
    }
}
