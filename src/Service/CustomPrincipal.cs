/*
 * A generic principal that takes only a CustomIdentity together with its role names.
 */
using System.Security.Principal;

namespace SYRATO.Jps2Access.Executables.Server.Service
{
    public class CustomPrincipal: GenericPrincipal
    {
        public CustomPrincipal(CustomIdentity identity, string[] roles)
            : base(identity, roles)
        {
        }
    }
}
