/*
 * Carries the client's UI culture to the service. CultureClientBehavior, added to a client
 * endpoint, puts the calling thread's UI culture name in a header of every outgoing request.
 * CultureBehavior, added to the service endpoint, registers itself on each operation, so the
 * dispatch thread takes that culture for the call and gets its earlier culture back afterwards.
 * Both sides must use the same header name and namespace, so the client reads the service's
 * constants.
 */
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Runs each operation of a service endpoint in the UI culture of the client that called it,
    /// sent by <see cref="CultureClientBehavior"/> in a message header.
    /// </summary>
    public class CultureBehavior : IEndpointBehavior, ICallContextInitializer
    {
        internal const string HeaderName = "Culture";
        internal const string HeaderNamespace = "http://elretra.com/services/contracts/v2.0041";

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (var operation in endpointDispatcher.DispatchRuntime.Operations)
            {
                // Added per operation, so every operation of the endpoint gets the culture.
                operation.CallContextInitializers.Add(this);
            }
        }

        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
        {
            var previous = Thread.CurrentThread.CurrentUICulture;
            // FindHeader returns a negative index when the request has no such header, and the
            // call then keeps the thread's current culture.
            var index = message.Headers.FindHeader(HeaderName, HeaderNamespace);
            if (index >= 0)
            {
                // GetCultureInfo throws CultureNotFoundException for a name it does not know,
                // which fails the call.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(message.Headers.GetHeader<string>(index));
            }

            // WCF hands this value back to AfterInvoke as the correlation state.
            return previous;
        }

        public void AfterInvoke(object correlationState)
        {
            // Restores the thread's culture so that later work on that thread does not inherit
            // this caller's culture.
            Thread.CurrentThread.CurrentUICulture = (CultureInfo)correlationState;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }

    /// <summary>
    /// Sends the client's UI culture with each call, for <see cref="CultureBehavior"/> on the service.
    /// </summary>
    public class CultureClientBehavior : IEndpointBehavior, IClientMessageInspector
    {
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            request.Headers.Add(MessageHeader.CreateHeader(CultureBehavior.HeaderName, CultureBehavior.HeaderNamespace,
                Thread.CurrentThread.CurrentUICulture.Name));
            // Nothing is done with the reply, so no correlation state is needed.
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
