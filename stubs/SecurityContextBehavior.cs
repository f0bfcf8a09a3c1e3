// Stand-in for the host's part that Mono's WCF leaves out: Mono validates the user name token,
// but never sets ServiceSecurityContext.Current (it stays null), so DataAccess could not tell
// who calls. Around each operation this sets Mono's private static field "current" to a context
// whose private "primary_identity" is the validated user name; it holds a lock until the call
// is over, then clears the field. It wraps each operation's invoker rather than adding an
// ICallContextInitializer, since Mono skips AfterInvoke when the operation throws.
// The example host adds it; IIS on .NET needs none of it.
using System;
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

namespace MonoServiceSecurityContext
{
    public class SecurityContextBehavior : IServiceBehavior
    {
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (var operation in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>()
                         .SelectMany(dispatcher => dispatcher.Endpoints)
                         .SelectMany(endpoint => endpoint.DispatchRuntime.Operations))
            {
                operation.Invoker = new SecurityContextInvoker(operation.Invoker);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        private class SecurityContextInvoker : IOperationInvoker
        {
            private static readonly FieldInfo Current =
                typeof(ServiceSecurityContext).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
            private static readonly FieldInfo PrimaryIdentity =
                typeof(ServiceSecurityContext).GetField("primary_identity", BindingFlags.NonPublic | BindingFlags.Instance);
            private static readonly object CallLock = new object();
            private readonly IOperationInvoker _invoker;

            public SecurityContextInvoker(IOperationInvoker invoker)
            {
                _invoker = invoker;
            }

            public bool IsSynchronous
            {
                get { return true; }
            }

            public object[] AllocateInputs()
            {
                return _invoker.AllocateInputs();
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                var security = OperationContext.Current.IncomingMessageProperties.Security;
                var token = security == null
                    ? null
                    : security.IncomingSupportingTokens.Select(specification => specification.SecurityToken)
                        .OfType<UserNameSecurityToken>().FirstOrDefault();
                lock (CallLock)
                {
                    try
                    {
                        if (token != null)
                        {
                            var context = new ServiceSecurityContext(new ReadOnlyCollection<IAuthorizationPolicy>(new List<IAuthorizationPolicy>()));
                            PrimaryIdentity.SetValue(context, new GenericIdentity(token.UserName));
                            Current.SetValue(null, context);
                        }

                        return _invoker.Invoke(instance, inputs, out outputs);
                    }
                    finally
                    {
                        Current.SetValue(null, null);
                    }
                }
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                throw new NotSupportedException();
            }
        }
    }
}
