using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Threading;
using MonoServiceSecurityContext;
using SYRATO.Jps2Access.Contracts.OperationContracts;
using SYRATO.Jps2Access.Executables.Server;
using SYRATO.Jps2Access.Executables.Server.Service;

namespace SYRATO.Jps2Access.Executables.Host
{
    /// <summary>
    /// The example host: does IIS's part for the service (IIS calls CustomServiceHostFactory through
    /// a .svc file) and sets in code what Web.config would set there. Runs from the app folder's
    /// root, so that the factory finds bin\, on the address given (a loopback default) until stopped.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var address = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/DataAccess.svc");
            var host = new HostFactory().CreateHost(typeof(DataAccess), address);

            var binding = new WSHttpBinding(SecurityMode.Message);
            binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
            binding.Security.Message.NegotiateServiceCredential = false;
            binding.Security.Message.EstablishSecurityContext = false;
            host.AddServiceEndpoint(typeof(IDataAccess), binding, "");

            var credentials = new CustomServiceCredentials();
            credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.Custom;
            credentials.UserNameAuthentication.CustomUserNamePasswordValidator = new CustomUserAuthenticator();
            host.Description.Behaviors.Remove<ServiceCredentials>();
            host.Description.Behaviors.Add(credentials);
            host.Description.Behaviors.Add(new SecurityContextBehavior());
            // Mono's WCF sends the reason of an operation's fault to the client only with this set.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;

            host.Open();
            Console.WriteLine("Der Dienst hört auf " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        private class HostFactory : CustomServiceHostFactory
        {
            public ServiceHost CreateHost(Type serviceType, params Uri[] baseAddresses)
            {
                return CreateServiceHost(serviceType, baseAddresses);
            }
        }
    }
}
