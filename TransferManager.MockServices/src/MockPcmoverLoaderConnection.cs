using TransferManager.Infrastructure;
using Elretra.PcmoverLoad.Contracts;

namespace TransferManager.MockServices
{
    /// <summary>
    /// On a real CommClient, the IPcmoverLoader interface would be wrapped in a ClientProxy or
    /// RemoteInstance but here it is right on the pipe.
    /// </summary>
    public class MockPcmoverLoaderConnection : IPcmoverLoaderConnection
    {
        public IPcmoverLoaderBase LoaderInterface { get; private set; }


        public MockPcmoverLoaderConnection(IPcmoverLoaderBase pcmoverLoader)
        {
            LoaderInterface = pcmoverLoader;
        }



        /// <summary>
        /// Open only until Close clears the loader reference.
        /// </summary>
        public bool IsOpen => LoaderInterface != null;

        public void Close()
        {
            LoaderInterface = null;
        }

        /// <summary>
        /// Disposing is the same as closing, and nothing is released beyond the reference.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
