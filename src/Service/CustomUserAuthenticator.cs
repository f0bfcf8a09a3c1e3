/*
 * Checks WCF user name and password credentials against two fixed accounts. Any other user name,
 * or a wrong password for a known one, raises a FaultException, which rejects the request;
 * returning normally accepts it.
 */
using System.IdentityModel.Selectors;
using System.ServiceModel;

namespace SYRATO.Jps2Access.Executables.Server.Service
{
	public class CustomUserAuthenticator : UserNamePasswordValidator
	{
		public CustomUserAuthenticator()
		{

		}

		public override void Validate(string userName, string password)
		{
			switch (userName)
			{
				case "PartnerUser":
					if (password != "<PARTNER_USER_PASSWORD>")
						throw new FaultException("Das angegebene Passwort ist nicht korrekt.");
					break;

				case "DemoUser":
					if (password != "<DEMO_USER_PASSWORD>")
						throw new FaultException("Das angegebene Passwort ist nicht korrekt.");
					break;
				default:
					throw new FaultException("Der angegebene Benutzername ist nicht korrekt.");
			}
		}
	}
}
