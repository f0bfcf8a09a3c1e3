/*
 * Gives a WCF service host its X.509 service certificate, loaded from a project resource, and
 * keeps it when WCF clones the credentials. The public constructor loads and assigns the
 * certificate; clones share the same certificate object.
 */
using System.IdentityModel.Selectors;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Security.Cryptography.X509Certificates;
using SYRATO.Jps2Access.Executables.Server.Properties;

namespace SYRATO.Jps2Access.Executables.Server.Service
{
	/// <summary>
	/// <see cref="ServiceCredentials"/>-Objekt für <see cref="CustomServiceHost"/>.
	/// </summary>
	public class CustomServiceCredentials : ServiceCredentials
	{
		#region Felder

		private readonly X509Certificate2 _certificate;

		#endregion

		#region Konstruktoren

		public CustomServiceCredentials()
		{
			_certificate = _certificate ?? LoadCertificate();
			ServiceCertificate.Certificate = _certificate;
		}

		private CustomServiceCredentials(CustomServiceCredentials other)
			: base(other)
		{
			_certificate = other._certificate;

		}

		#endregion

		#region Methoden

		private X509Certificate2 LoadCertificate()
		{
			var certificate = new X509Certificate2(Resources.SYRATO_Jps2Access, "<CERTIFICATE_PASSWORD>");
			return certificate;
		}

		#endregion

		#region ServiceCredentials-Member

		public override SecurityTokenManager CreateSecurityTokenManager()
		{
			return new ServiceCredentialsSecurityTokenManager(this);
		}

		protected override ServiceCredentials CloneCore()
		{
			// WCF calls this when it copies the credentials; the private constructor reuses the
			// base copy and the already loaded certificate instead of reading the resource again.
			return new CustomServiceCredentials(this);
		}

		#endregion
	}
}
