/*
 * Builds WCF service hosts whose service instances come from a Unity container. The constructor
 * first sets the Common.Logging adapter and then fills the container by scanning the assemblies in
 * the application's bin folder. CreateServiceHost later passes that same container to each
 * CustomServiceHost, so registration has finished before any host is created.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Common.Logging;
using SYRATO.ApplicationFoundation.Common.Logging.Loupe;
using SYRATO.Jps2Access.Executables.Server.Properties;
using Unity;
using Unity.AutoRegistration;

namespace SYRATO.Jps2Access.Executables.Server.Service
{
	public class CustomServiceHostFactory : ServiceHostFactory
	{
		private readonly IUnityContainer _container;

		public CustomServiceHostFactory()
		{
			Common.Logging.LogManager.Adapter = new LoupeFactoryAdapter();
			_container = new UnityContainer();
			RegisterTypes(_container);
		}

		private void RegisterTypes(IUnityContainer container)
		{
			Common.Logging.ILog logger = LogManager.GetCurrentClassLogger();

			try
			{
				logger.Trace(m => m("LoadAllAssemblies from " + AppDomain.CurrentDomain.BaseDirectory));

				// Only non-system types whose full name contains "SYRATO." are kept, and of
				// those only types matching ImplementsITypeName are registered.
				container
					.ConfigureAutoRegistration()
					.LoadAllAssemblies(AppDomain.CurrentDomain.BaseDirectory + "bin\\", true)
					.ExcludeSystemAssemblies()
					.Exclude(type => !type.FullName.Contains("SYRATO."))
					.Include(If.ImplementsITypeName, Then.Register())
					.ApplyAutoRegistration();

				// Each registration is traced with its name, its registered type and its mapped
				// type, plus their assembly names, to show what the scan found.
				foreach (var reg in container.Registrations)
				{
					var containerRegistration = reg;
					logger.Trace(
						m =>
							m(string.Concat("name ", containerRegistration.Name, "\n", "type ",
								containerRegistration.RegisteredType, ", ",
								containerRegistration.RegisteredType.Assembly.GetName().Name, "\n", "mapTo ",
								containerRegistration.MappedToType, ", ",
								containerRegistration.MappedToType.Assembly.GetName().Name)));
				}
			}
			catch (System.Reflection.ReflectionTypeLoadException ex)
			{
				// A type load failure during the scan carries one loader exception per failing
				// type. Each one is logged as fatal before rethrowing, so the factory constructor
				// fails and no host is built.
				foreach (var exception in ex.LoaderExceptions)
				{
					logger.Fatal(m => m("Fehler: {0}", exception.ToString()));
				}

				throw;
			}
		}

		protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
		{
			return new CustomServiceHost(_container, serviceType, baseAddresses);
		}

		private static void SetHostCredentialCertificate(ServiceHostBase host)
		{
		}
	}
}
