// Stand-in for the module class of the PCmover wizard (WizardModule), which is not rebuilt: the
// transfer manager loads it as a module and starts one wizard in each driven transfer's tab.
using Elretra.Tools.Helpers;
using PCmover.Infrastructure;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using WizardModule.Views;

namespace WizardModule
{
    /// <summary>
    /// The wizard's module. A wizard starts in a transfer's tab, on the tab's own container, through
    /// <see cref="DeferredInitialize"/>.
    /// </summary>
    public class WizardModuleModule : IModule
    {
        /// <summary> Nothing to do for the program: the wizard starts per tab. </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Starts a wizard in the tab whose container is <paramref name="container"/>: registers its
        /// engine as <see cref="IPCmoverEngine"/>, puts a placeholder view in the tab's region (the
        /// wizard's own region names are not in the tree, so each region of the tab's region manager
        /// gets one) and connects the engine to the PCmover service. False when the wizard cannot
        /// start with its policy; the stand-in loads none, so it is always true.
        /// </summary>
        public bool DeferredInitialize(IUnityContainer container, WizardParameters p)
        {
            var engine = new WizardEngine(container.Resolve<IEventAggregator>(), p, container.Resolve<LlTraceSource>());
            container.RegisterInstance<IPCmoverEngine>(engine);

            foreach (var region in container.Resolve<IRegionManager>().Regions)
            {
                region.Add(new WizardView(p));
            }

            engine.ConnectToPcmoverServiceAsync();
            return true;
        }
    }
}
