using System.Collections;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elretra.PcmoverLoad.Contracts;

namespace Elretra.PcmoverLoad.Proxies
{
    /// <summary>
    /// Client of a loader endpoint, typed by the loader contract it serves (IPcmoverLoaderService or
    /// IPcmoverLoaderUi). The loader operations are public, so callers may use the class or the
    /// interface; each forwards to Channel.
    /// </summary>
    public class PcmoverLoaderClient<T> : ClientBase<T>, IPcmoverLoaderBase
        where T : class, IPcmoverLoaderBase
    {
        /// <summary>
        /// Opens nothing: callers set credentials and behaviors first, then call Open.
        /// </summary>
        public PcmoverLoaderClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        // IPcmoverLoaderBase
        public LoaderInfo GetLoaderInfo(LoaderInfoFlags flags)
        {
            return Channel.GetLoaderInfo(flags);
        }

        public LoadResult Load(IDictionary environment)
        {
            return Channel.Load(environment);
        }

        public LoadResult Unload()
        {
            return Channel.Unload();
        }

        public bool UninstallLoader()
        {
            return Channel.UninstallLoader();
        }
    }
}
