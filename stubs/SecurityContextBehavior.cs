// Stand-in for the host's part that Mono's WCF leaves out: Mono validates the user name token,
// but never sets ServiceSecurityContext.Current (it stays null), so DataAccess could not tell
// who calls. Before each operation this sets Mono's private static field "current" to a context
// whose private "primary_identity" is the validated user name; it holds a lock until the call
// is over, then clears the field. The example host adds it; IIS on .NET needs none of it.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Policy;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace MonoServiceSecurityContext
{
    public class SecurityContextBehavior : IServiceBehavior, ICallContextInitializer
    {
        private static readonly FieldInfo Current =
            typeof(ServiceSecurityContext).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo PrimaryIdentity =
            typeof(ServiceSecurityContext).GetField("primary_identity", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly SemaphoreSlim CallLock = new SemaphoreSlim(1);

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (var operation in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>()
                         .SelectMany(dispatcher => dispatcher.Endpoints)
                         .SelectMany(endpoint => endpoint.DispatchRuntime.Operations))
            {
                operation.CallContextInitializers.Add(this);
            }
        }

        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
        {
            var token = message.Properties.Security == null
                ? null
                : message.Properties.Security.IncomingSupportingTokens
                    .Select(specification => specification.SecurityToken).OfType<UserNameSecurityToken>().FirstOrDefault();
            CallLock.Wait();
            if (token != null)
            {
                var context = new ServiceSecurityContext(new ReadOnlyCollection<IAuthorizationPolicy>(new List<IAuthorizationPolicy>()));
                PrimaryIdentity.SetValue(context, new GenericIdentity(token.UserName));
                Current.SetValue(null, context);
            }

            return null;
        }

        public void AfterInvoke(object correlationState)
        {
            Current.SetValue(null, null);
            CallLock.Release();
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
