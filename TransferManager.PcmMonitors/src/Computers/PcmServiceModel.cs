/*
 * Holds the service endpoints known for one computer, one slot per endpoint type, plus a model
 * that pairs them with the computer's host name and an id. Callers change slots only through Set
 * and Remove, which dispatch on PcmoverEndpointType to private setters. Each setter raises its own
 * change and the affected Has flags only when the value actually changed, so bound views can watch
 * HasAny or a group flag. Unified addresses are kept in an SbAndTcpEndpoint holder rather than a
 * plain field, and Remove treats that type differently. Download endpoints have their own flag and
 * do not count toward HasAny.
 */
using Prism.Mvvm;
using System;
using System.ServiceModel;
using TransferManager.Infrastructure;

namespace TransferManager.PcmMonitors.Computers
{
    public class PcmoverEndpoints : BindableBase
    {
        /// <summary>
        /// Each group flag is true when at least one slot of that group is set.
        /// </summary>
        public bool HasLoaderEndpoint => LoaderServiceEndpoint != null || LoaderUiEndpoint != null;
        public bool HasPcmoverEndpoint => PcmoverQueryEndpoint != null || PcmoverMonitorEndpoint != null || PcmoverControlEndpoint != null;
        /// <summary>
        /// Download endpoints are left out here, so a computer with only download endpoints reports
        /// HasAny as false.
        /// </summary>
        public bool HasAny => HasPcmoverEndpoint || HasLoaderEndpoint || HasUnifiedEndpoint;

        private EndpointAddress _loaderServiceEndpoint;
        private EndpointAddress _loaderUiEndpoint;
        private EndpointAddress _pcmoverQueryEndpoint;
        private EndpointAddress _pcmoverMonitorEndpoint;
        private EndpointAddress _pcmoverControlEndpoint;
        private EndpointAddress _downloadQueryEndpoint;
        private EndpointAddress _downloadMonitorEndpoint;
        private EndpointAddress _downloadControlEndpoint;
        /// <summary>
        /// The holder is created with the instance and never replaced. UnifiedEndpoint reads from
        /// it and writes through SetEndpoint, whose result decides whether notifications are
        /// raised.
        /// </summary>
        private SbAndTcpEndpoint _unifiedMultiEndpoint = new SbAndTcpEndpoint();

        public bool HasUnifiedEndpoint => UnifiedEndpoint != null;
        public bool HasDownloadEndpoint => DownloadQueryEndpoint != null || DownloadMonitorEndpoint != null || DownloadControlEndpoint != null;

        public EndpointAddress LoaderServiceEndpoint
        {
            get => _loaderServiceEndpoint;
            private set
            {
                // SetProperty returns false for an equal value, so a repeated Set of the same
                // address raises nothing. On a change, both the group flag and HasAny are
                // refreshed.
                if (SetProperty(ref _loaderServiceEndpoint, value))
                {
                    RaisePropertyChanged(nameof(HasLoaderEndpoint));
                    RaisePropertyChanged(nameof(HasAny));
                }
            }
        }

        public EndpointAddress LoaderUiEndpoint
        {
            get => _loaderUiEndpoint;
            private set
            {
                if (SetProperty(ref _loaderUiEndpoint, value))
                {
                    RaisePropertyChanged(nameof(HasLoaderEndpoint));
                    RaisePropertyChanged(nameof(HasAny));
                }
            }
        }

        /// <summary>
        /// The three Pcmover setters share this because all of them feed the same two flags.
        /// </summary>
        private void RaisePcmoverEndpointChanged()
        {
            RaisePropertyChanged(nameof(HasPcmoverEndpoint));
            RaisePropertyChanged(nameof(HasAny));
        }

        public EndpointAddress PcmoverQueryEndpoint
        {
            get => _pcmoverQueryEndpoint;
            private set
            {
                if (SetProperty(ref _pcmoverQueryEndpoint, value))
                {
                    RaisePcmoverEndpointChanged();
                }
            }
        }

        public EndpointAddress PcmoverMonitorEndpoint
        {
            get => _pcmoverMonitorEndpoint;
            private set
            {
                if (SetProperty(ref _pcmoverMonitorEndpoint, value))
                {
                    RaisePcmoverEndpointChanged();
                }
            }
        }

        public EndpointAddress PcmoverControlEndpoint
        {
            get => _pcmoverControlEndpoint;
            private set
            {
                if (SetProperty(ref _pcmoverControlEndpoint, value))
                {
                    RaisePcmoverEndpointChanged();
                }
            }
        }

        public EndpointAddress DownloadQueryEndpoint
        {
            get => _downloadQueryEndpoint;
            private set
            {
                if (SetProperty(ref _downloadQueryEndpoint, value))
                {
                    // Download setters refresh only HasDownloadEndpoint, in line with download
                    // endpoints being absent from HasAny.
                    RaisePropertyChanged(nameof(HasDownloadEndpoint));
                }
            }
        }
        public EndpointAddress DownloadMonitorEndpoint
        {
            get => _downloadMonitorEndpoint;
            private set
            {
                if (SetProperty(ref _downloadMonitorEndpoint, value))
                {
                    RaisePropertyChanged(nameof(HasDownloadEndpoint));
                }
            }
        }
        public EndpointAddress DownloadControlEndpoint
        {
            get => _downloadControlEndpoint;
            private set
            {
                if (SetProperty(ref _downloadControlEndpoint, value))
                {
                    RaisePropertyChanged(nameof(HasDownloadEndpoint));
                }
            }
        }
        public EndpointAddress UnifiedEndpoint
        {
            get => _unifiedMultiEndpoint.Endpoint;
            private set
            {
                // Notifications follow a true result from SetEndpoint, including the one for
                // UnifiedEndpoint itself, since this property has no backing field for
                // SetProperty.
                if (_unifiedMultiEndpoint.SetEndpoint(value))
                {
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(HasUnifiedEndpoint));
                    RaisePropertyChanged(nameof(HasAny));
                }
            }
        }
        /// <summary>
        /// Returns false when no address is stored for the type; otherwise it compares the stored
        /// address using EndpointAddress's equality operator.
        /// </summary>
        public bool Matches(PcmoverEndpointAddress pcmAddress)
        {
            var endpointAddress = Get(pcmAddress.Type);
            if (endpointAddress == null)
                return false;

            return endpointAddress == pcmAddress.Address;
        }
        public void Set(PcmoverEndpointAddress pcmAddress)
        {
            Set(pcmAddress.Type, pcmAddress.Address);
        }

        /// <summary>
        /// Passing null clears the slot, which Remove relies on; a type not listed here is ignored
        /// without error.
        /// </summary>
        public void Set(PcmoverEndpointType type, EndpointAddress epAddress)
        {
            switch (type)
            {
                case PcmoverEndpointType.LoaderService:
                    LoaderServiceEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.LoaderUi:
                    LoaderUiEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.PcmoverQuery:
                    PcmoverQueryEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.PcmoverMonitor:
                    PcmoverMonitorEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.PcmoverControl:
                    PcmoverControlEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.DownloadQuery:
                    DownloadQueryEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.DownloadMonitor:
                    DownloadMonitorEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.DownloadControl:
                    DownloadControlEndpoint = epAddress;
                    break;
                case PcmoverEndpointType.Unified:
                    UnifiedEndpoint = epAddress;
                    break;
            }

        }
        /// <summary>
        /// Returns null both for an empty slot and for a type not listed here.
        /// </summary>
        public EndpointAddress Get(PcmoverEndpointType epType)
        {
            switch (epType)
            {
                case PcmoverEndpointType.LoaderService:
                    return LoaderServiceEndpoint;
                case PcmoverEndpointType.LoaderUi:
                    return LoaderUiEndpoint;
                case PcmoverEndpointType.PcmoverQuery:
                    return PcmoverQueryEndpoint;
                case PcmoverEndpointType.PcmoverMonitor:
                    return PcmoverMonitorEndpoint;
                case PcmoverEndpointType.PcmoverControl:
                    return PcmoverControlEndpoint;
                case PcmoverEndpointType.DownloadQuery:
                    return DownloadQueryEndpoint;
                case PcmoverEndpointType.DownloadMonitor:
                    return DownloadMonitorEndpoint;
                case PcmoverEndpointType.DownloadControl:
                    return DownloadControlEndpoint;
                case PcmoverEndpointType.Unified:
                    return UnifiedEndpoint;
            }

            return null;
        }

        /// <summary>
        /// A unified address is removed from the shared set, not cleared, so other unified
        /// addresses stay. Every other type is simply set to null.
        /// </summary>
        public void Remove(PcmoverEndpointAddress pcmAddress)
        {
            if (pcmAddress.Type == PcmoverEndpointType.Unified)
            {
                // Notifications are raised only when RemoveEndpoint reports that it removed
                // something.
                if (_unifiedMultiEndpoint.RemoveEndpoint(pcmAddress.Address))
                {
                    RaisePropertyChanged(nameof(UnifiedEndpoint));
                    RaisePropertyChanged(nameof(HasUnifiedEndpoint));
                    RaisePropertyChanged(nameof(HasAny));
                }
                return;
            }
            // A non-unified slot is cleared whatever address was passed, even one that differs
            // from the stored address.
            Set(pcmAddress.Type, null);
        }

    }


    /// <summary>
    /// All the PCmover api information associated with a computer
    /// </summary>
    public class PcmServiceModel
    {
        public string HostName { get; }
        public int ModelId { get; }      // For uniquely identifying this element after name changes to machine names

        public PcmoverEndpoints Endpoints { get; } = new PcmoverEndpoints();

        /// <summary>
        /// The counter is shared by every instance. Each non-design construction takes the next
        /// value, so the first model gets 1 and the second gets 2.
        /// </summary>
        private static int _nextId = 1;
        
        /// <summary>
        /// Marked obsolete with the error flag, so code that calls this constructor fails to
        /// compile. The instance it builds has ModelId 0 and no endpoints.
        /// </summary>
        [Obsolete("For design only", true)]
        public PcmServiceModel()
        {
            HostName = "DESIGN";
        }

        public PcmServiceModel(PcmoverEndpointAddress pcmAddress)
        {
            // The host name is stored upper-cased, so 'pc1' and 'PC1' give the same HostName. The
            // endpoint that created the model becomes its first filled slot.
            HostName = pcmAddress.HostName.ToUpper();
            ModelId = _nextId++;
            Endpoints.Set(pcmAddress);
        }
    }
}
