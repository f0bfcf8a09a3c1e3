using System;
using System.ServiceModel;
using Unity;

namespace SYRATO.Jps2Access.Executables.Server.Service
{
	/// <summary>
	/// Unity-fähiger <see cref="ServiceHost"/>.
	/// </summary>
	internal class CustomServiceHost : ServiceHost
	{
		/// <summary>
		/// Initialisiert eine neue Instanz der <see cref="CustomServiceHost"/>-Klasse.
		/// </summary>
		/// <param name="container">Unity-Container mit registrierten Abhängigkeiten.</param>
		/// <param name="serviceType">Type des Service zum Homen.</param>
		/// <param name="baseAddresses">Basisadressen des Service.</param>
		public CustomServiceHost(IUnityContainer container, Type serviceType, params Uri[] baseAddresses)
			: base(serviceType, baseAddresses)
		{
			// Checked after the base constructor has run, since the base call comes first.
			if (container == null)
				throw new ArgumentNullException("container");

			// Every contract the service implements gets the Unity instance provider, so all its
			// endpoints get instances from the container.
			foreach (var contract in ImplementedContracts.Values)
			{
				contract.Behaviors.Add(new CustomInstanceProvider(container));
			}
		}
	}
}
