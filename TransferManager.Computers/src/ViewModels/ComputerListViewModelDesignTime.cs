/*
 * Supplies fixed sample data for the XAML designer of the computer list: counts, a default policy
 * file and path, and a one-item list of DesignComputer. DesignComputer's properties carry the
 * names the list view binds to on a real computer row, so the layout can be previewed.
 */
using Elretra.Tools.Helpers;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Windows;
using Unity;
using Prism.Regions;
using TransferManager.Computers.AddedComputers;
using TransferManager.Computers.Properties;
using TransferManager.Infrastructure;
using static TransferManager.Infrastructure.DiscoveryEvents;
using TransferManager.PcmMonitors;
using TransferManager.PcmMonitors.Computers;
using static TransferManager.PcmMonitors.PcmMonitorEvents;

namespace TransferManager.Computers.ViewModels
{
    public class ComputerListViewModelDesignTime
    {
        public int NumTotalComputers => 1;
        public int NumDisplayedComputers => 1;
        public string DefaultPolicyFile => "policy.pol";
        public string DefaultPolicyPath => "C:\\xyz\\policy.pol";
        /// <summary>
        /// FilterIndex stays at 0, and TooManyMachineVisibility stays at its default, Visible.
        /// </summary>
        public int FilterIndex { get; set; }
        public List<DesignComputer> FilteredComputers { get; set; }
        public Visibility TooManyMachineVisibility { get; set; }

        public ComputerListViewModelDesignTime()
        {
            DesignComputer dc = new DesignComputer();
            FilteredComputers = new List<DesignComputer>() { dc };
        }

        /// <summary>
        /// Stands in for a monitor and exposes only RebootRequired.
        /// </summary>
        public class DesignMonitor
        {
            public bool RebootRequired { get; set; }
        }

        public class DesignComputer
        {
            /// <summary>
            /// These are pack URIs resolved from this assembly; the box image is the same one
            /// ComputerViewModel shows for a deselected row.
            /// </summary>
            public string BoxUri { get; set; } = "/TransferManager.Computers;component/Assets/BoxLarge.png";
            public string HostName { get; set; } = "DesignHost";
            public string State { get; set; } = "Could not connect to Loader";
            public DesignMonitor Monitor { get; set; }  = new DesignMonitor();
            public bool IsSelectable { get; set; }
            public string DisplayName => HostName;
            public bool IsUninstallable { get; set; }
            public string ComputerListDirection { get; set; } = "/TransferManager.Computers;component/Assets/noIcon.png";
            public string StateListDirection { get; set; } = "/TransferManager.Computers;component/Assets/noIcon.png";
            public bool IsRemovable { get; set; } = true;

        }
    }
}
