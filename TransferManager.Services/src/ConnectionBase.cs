/*
 * Base class for WCF client connections. A subclass constructor builds and opens a proxy into
 * _proxy, and Close or Dispose tears it down and then drops the reference. Failures are traced and
 * kept in LastException rather than thrown.
 */
using System;
using System.ServiceModel;
using Elretra.Tools.Helpers;

namespace TransferManager.Services
{
    public class ConnectionBase<ProxyType> where ProxyType : class, ICommunicationObject
    {
        protected ProxyType _proxy;

        /// <summary>
        /// True whenever a proxy is held, whatever its CommunicationState, so a faulted proxy still
        /// reads as open until Close runs.
        /// </summary>
        public bool IsOpen => _proxy != null;
        public Exception LastException { get; protected set; }
        
        protected LlTraceSource Ts { get; }

        public ConnectionBase( LlTraceSource ts)
        {
            Ts = ts;
        }


        /// <summary>
        /// Close and release the connection
        /// </summary>
        public void Close()
        {
            if (_proxy != null)
        {
            try
            {
                // Close throws on a faulted channel, so a faulted proxy is aborted instead.
                if (_proxy.State == CommunicationState.Faulted)
                {
                    _proxy.Abort();
                }
                else
                {
                    _proxy.Close();
                }
            }
            catch (Exception ex)
            {
                Ts?.TraceException(ex, @"Close");
                LastException = ex;
            }

            // Cleared even when closing failed, so IsOpen turns false and a second Close does
            // nothing.
            _proxy = null;
        }
    }

    public void Dispose()
        {
            Close();
        }
    }
}
