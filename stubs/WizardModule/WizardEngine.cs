// Stand-in for the engine of the PCmover wizard (WizardModule), which is not rebuilt: it only opens and
// closes the control channel to the PCmover service.
using System;
using System.Threading.Tasks;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using Prism.Events;
using TransferManager.Infrastructure;

namespace WizardModule
{
    /// <summary>
    /// Connects to the PCmover service through <see cref="WizardParameters.ConnectToPcmoverService"/>
    /// and, on <see cref="ProcessShutdownRequest"/>, stops the service when asked to (Cancelled) and
    /// closes the channel. It drives no transfer and never reboots.
    /// </summary>
    internal class WizardEngine : IPCmoverEngine
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly WizardParameters _p;
        private readonly LlTraceSource _ts;
        private IPcmoverControl _control;

        public WizardEngine(IEventAggregator eventAggregator, WizardParameters p, LlTraceSource ts)
        {
            _eventAggregator = eventAggregator;
            _p = p;
            _ts = ts;
            _eventAggregator.GetEvent<ProcessShutdownRequest>().Subscribe(OnShutdownRequest, ThreadOption.BackgroundThread, true);
        }

        public bool IsRebooting => false;

        public Task<bool> ConnectToPcmoverServiceAsync()
        {
            return Task.Run(() =>
            {
                _control = _p.ConnectToPcmoverService?.ConnectToControl(_p.PcmoverServiceAddress, new PcmoverControlCallback(null, _eventAggregator, _ts));
                _ts?.TraceCaller($"Connected to {_p.PcmoverServiceAddress?.Uri}: {_control != null}");
                return _control != null;
            });
        }

        private void OnShutdownRequest(ShutdownEventArgs args)
        {
            var control = _control;
            _control = null;
            if (control == null)
            {
                return;
            }
            _ts?.TraceCaller($"Shutdown {args.TransferState}");
            if (args.TransferState == TransferStateEnum.Cancelled)
            {
                CodeHelper.trycatch(() => control.ShutdownPcmoverApp(true));
            }
            CodeHelper.trycatch(() => (control as IDisposable)?.Dispose());
        }
    }
}
