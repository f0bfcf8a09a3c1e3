/*
 * Lets a WCF service get its instances from a Unity container. Attached as a contract behavior, it
 * sets itself as the dispatch runtime's instance provider in ApplyDispatchBehavior. After that,
 * WCF calls GetInstance, which resolves the host's service type from the container. Both
 * GetInstance overloads resolve the same way and ignore the message. ReleaseInstance does nothing,
 * so instances are neither disposed nor handed back to the container.
 */
using System;
using Unity;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace SYRATO.Jps2Access.Executables.Server.Service
{
    public class CustomInstanceProvider : IInstanceProvider, IContractBehavior
    {
        private readonly IUnityContainer _container;

        public CustomInstanceProvider(IUnityContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _container = container;
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return GetInstance(instanceContext);
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            // The type comes from the host description, not the contract, so every endpoint of the
            // host resolves the same service class, and Unity must be able to build it.
            return _container.Resolve(instanceContext.Host.Description.ServiceType);
        }

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
        }

        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            // Only server-side dispatch changes here; the other behavior hooks are left empty.
            dispatchRuntime.InstanceProvider = this;
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }
    }
}
