/*
 * Plugs the policy editor into a Prism shell and adds two helpers. Initialize places
 * PolicyEditorView in its region and registers the page and tab views under string keys. TabAction
 * lets a button inside a tab close that tab through the Prism region on the enclosing TabControl.
 * XmlCompare reports whether two objects differ by serializing both to XML, dropping empty
 * attributes and elements, and comparing what is left structurally.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interactivity;
using System.Windows.Controls.Primitives;
using System.Xml;
using System.Windows.Controls;

using Prism.Modularity;
using Prism.Regions;
using Unity;

using TransferManager.Infrastructure;
using PolicyEditorModule.Views;

namespace PolicyEditorModule
{
  public class PolicyEditorModule : IModule
  {
    readonly IUnityContainer _container;
    readonly RegionManager _regionManager;

    public PolicyEditorModule(IUnityContainer container, RegionManager regionManager)
    {
      _container = container;
      _regionManager = regionManager;
    }

    public void Initialize()
    {
      // Prism calls this factory when the named region is created, so PolicyEditorView and its
      // dependencies are resolved at that point, not during Initialize.
      _regionManager.RegisterViewWithRegion(RegionNames.PolicyEditorRegion, () => _container.Resolve<PolicyEditorView>());

      // Each view is keyed as object by a string name, so a navigation request using that exact
      // string can resolve it; with no lifetime manager, Unity builds a new instance on each
      // resolve.
      _container.RegisterType<object, UIPolicyView>("UIPolicyView");
      _container.RegisterType<object, GeneralView>("GeneralView");
      _container.RegisterType<object, WelcomePageTabView>("WelcomePageTabView");
      _container.RegisterType<object, LicensePageTabView>("LicensePageTabView");
      _container.RegisterType<object, GetInstalledPageTabView>("GetInstalledPageTabView");

      _container.RegisterType<object, AdvancedOptionsPageTabView>("AdvancedOptionsPageTabView");
      _container.RegisterType<object, FindPCPageTabView>("FindPCPageTabView");
      _container.RegisterType<object, AnalyzePCPageTabView>("AnalyzePCPageTabView");
      _container.RegisterType<object, SelectImagePageTabView>("SelectImagePageTabView");
      _container.RegisterType<object, FilesBasedTransferPageTabView>("FilesBasedTransferPageTabView");
      _container.RegisterType<object, FilesBasedTransferProgressPageTabView>("FilesBasedTransferProgressPageTabView");
      _container.RegisterType<object, FilesBasedAnalyzePageTabView>("FilesBasedAnalyzePageTabView");
      _container.RegisterType<object, ProfileMigratorView>("ProfileMigratorView");
      _container.RegisterType<object, AdvancedTabView>("AdvancedTabView");

      _container.RegisterType<object, ApplicationPageTabView>("ApplicationPageTabView");
      _container.RegisterType<object, DetailedButtonListTabView>("DetailedButtonListTabView");
      _container.RegisterType<object, DocumentsPageTabView>("DocumentsPageTabView");
      _container.RegisterType<object, UsersPageTabView>("UsersPageTabView");
      _container.RegisterType<object, TransferProgressPageTabView>("TransferProgressPageTabView");
      _container.RegisterType<object, TransferCompletePageTabView>("TransferCompletePageTabView");

      _container.RegisterType<object, DownloadManagerPageTabView>("DownloadManagerPageTabView");

      _container.RegisterType<object, CustomTransferPageTab>("CustomTransferPageTab");

      _container.RegisterType<object, EnginePolicyView>("EnginePolicyView");

      _container.RegisterType<object, Views.EnginePolicy.ConnectionTab>("ConnectionTab");
      _container.RegisterType<object, Views.EnginePolicy.SettingsTab>("SettingsTab");
      _container.RegisterType<object, Views.EnginePolicy.ReportsTab>("ReportsTab");
      _container.RegisterType<object, Views.EnginePolicy.ConfigurationTab>("ConfigurationTab");
      _container.RegisterType<object, Views.EnginePolicy.AutoRunTab>("AutoRunTab");
      _container.RegisterType<object, Views.EnginePolicy.ApplicationsTab>("ApplicationsTab");
      _container.RegisterType<object, Views.EnginePolicy.RegistrationTab>("RegistrationTab");
      _container.RegisterType<object, Views.EnginePolicy.AlertsTab>("AlertsTab");
      _container.RegisterType<object, Views.EnginePolicy.RulesTab>("RulesTab");
    }
  }

  public class TabAction : TriggerAction<Button>
  {
    /// <summary>
    /// Each guard returns quietly, so a button outside a tab, a TabControl with no region, or
    /// content the region does not hold leaves the UI unchanged.
    /// </summary>
    protected override void Invoke(object parameter)
    {
      var args = parameter as RoutedEventArgs;
      if (args == null)
        return;

      // OriginalSource is the element actually clicked, possibly deep inside the button's
      // template, so the search climbs from there to the nearest TabItem.
      var tabItem = FindParent<TabItem>(args.OriginalSource as DependencyObject);
      if (tabItem == null)
        return;

      var tabControl = FindParent<TabControl>(tabItem);
      if (tabControl == null)
        return;

      // Value stays null until Prism has created a region for this TabControl.
      var region = RegionManager.GetObservableRegion(tabControl).Value;
      if (region == null)
        return;

      // Removing the view from the region, not from the TabControl's items, keeps Prism's view
      // list and the displayed tabs in step.
      if (region.Views.Contains(tabItem.Content))
        region.Remove(tabItem.Content);
    }

    /// <summary>
    /// Returns the nearest visual ancestor of type T, never child itself, or null once the root has
    /// been passed.
    /// </summary>
    private static T FindParent<T>(DependencyObject child) where T : DependencyObject
    {
      DependencyObject parentObject = VisualTreeHelper.GetParent(child);
      if (parentObject == null)
        return null;

      T parent = parentObject as T;
      if (parent != null)
        return parent;

      return FindParent<T>(parentObject);
    }
  }

    public static class XmlCompare
    {
        /// <summary>
        /// Returns true only when both objects are non-null and their normalized XML differs; if
        /// either is null it returns false, so a change to or from null is not reported.
        /// </summary>
        public static bool Changed<T>(T a,T b)
        {
            if (a!=null && b!=null)
            {
                var xA = SerializeObject(a);
                var xB = SerializeObject(b);
                return !CompareNodes(xA,xB);
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Serializes with the runtime type rather than T, so a derived instance passed as its base
        /// type keeps its own members; blank serializer output yields null.
        /// </summary>
        private static XmlNode SerializeObject<T>(T obj)
        {
           var doc = new XmlDocument();
           doc.XmlResolver = null;
           System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(obj.GetType());
           using (var sw = new System.IO.StringWriter())
           {
              serializer.Serialize(sw, obj);
              String xmlString = sw.ToString();
              if (!String.IsNullOrWhiteSpace(xmlString))
              {
                 doc.LoadXml(xmlString);
                 return doc.DocumentElement;
              }
              return null;
           }
        }  
         
        /// <summary>
        /// Works on clones, so the normalizing passes leave the callers' nodes untouched. Example:
        /// &lt;P&gt;&lt;Name&gt;&lt;/Name&gt;&lt;Id&gt;5&lt;/Id&gt;&lt;/P&gt; and
        /// &lt;P&gt;&lt;Id&gt;5&lt;/Id&gt;&lt;/P&gt; both reduce to
        /// &lt;P&gt;&lt;Id&gt;5&lt;/Id&gt;&lt;/P&gt; and compare equal. Any exception yields false,
        /// which Changed turns into true.
        /// </summary>
        public static bool CompareNodes(XmlNode N1, XmlNode N2)
        {
            try
            {
                if (N1 == null && N2 == null)
                    return true;
                if (N1 == null || N2 == null)
                    return false;
                var cpN1=N1.Clone();
                // Removal runs first, so the only leaves left to self-close are elements that
                // still carry attributes.
                RemoveEmptyNodes(cpN1);
                SelfCloseNodes(cpN1);
                var xmlN1 = System.Xml.Linq.XDocument.Parse(cpN1.OuterXml);

                var cpN2 = N2.Clone();
                RemoveEmptyNodes(cpN2);
                SelfCloseNodes(cpN2);
                var xmlN2 = System.Xml.Linq.XDocument.Parse(cpN2.OuterXml);

                return System.Xml.Linq.XNode.DeepEquals(xmlN1, xmlN2);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Children are cleaned before the node's own test, so a parent emptied by their removal is
        /// removed in the same pass.
        /// </summary>
        private static void RemoveEmptyNodes(XmlNode node)
        {
            if (node.Attributes?.Count > 0)
            {
                for (int i = node.Attributes.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(node.Attributes[i].Value))
                        node.Attributes.RemoveAt(i);
                }
            }

            if (node.HasChildNodes)
            {
                var children = node.ChildNodes;
                int count = children.Count;

                // Counting down over a count taken once keeps the indexes valid, since removing
                // child i only shifts the children above it.
                for (int i=count - 1; i >=0; i--)
                {
                    RemoveEmptyNodes(children[i]);
                }
            }
            // Attributes is null for text and other non-element nodes, and null == 0 is false, so
            // only elements are ever removed; an element's Value is always null, which leaves
            // children and attributes as the real test.
            if (!node.HasChildNodes &&(node.Attributes?.Count==0 && string.IsNullOrEmpty(node.Value)))
            {
                node.ParentNode.RemoveChild(node);
            }
        }
        /// <summary>
        /// Childless elements with empty inner XML are marked IsEmpty, so &lt;a x="1"&gt;&lt;/a&gt;
        /// and &lt;a x="1"/&gt; end up in the same form; LINQ to XML would otherwise treat the two
        /// as different.
        /// </summary>
        private static void SelfCloseNodes(XmlNode node)
        {
            if (node.HasChildNodes)
            {
                foreach (XmlNode childnode in node.ChildNodes)
                {
                    SelfCloseNodes(childnode);
                }
            }
            else
            {
                if (String.IsNullOrEmpty(node.InnerXml) && node.NodeType == XmlNodeType.Element)
                {
                    var xmlElement = (XmlElement)node;
                    xmlElement.IsEmpty = true;
                }
            }
        }
    }
}
