// Stand-in for the add-in host framework (AddinExpress.MSO and AddinExpress.OL), which is not served and needs Office.
// A plain stand-in: controls keep their properties and raise their events when the host program calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);

    public enum ADXOfficeHostApp { ohaOutlook = 1 }
    [Flags] public enum ADXRibbons { msrOutlookMailRead = 1, msrOutlookMailCompose = 2, msrOutlookExplorer = 4 }
    public enum ADXRibbonXControlSize { Regular = 0, RibbonXControlSizeLarge = 1 }

    public interface IRibbonControl { string Id { get; } }

    public class ADXAddinModule : Component
    {
        public object HostApplication { get; private set; }
        public string AddinName { get; set; }
        public string Description { get; set; }
        public ImageList Images { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public event ADXEvents_EventHandler AddinStartupComplete;

        public virtual IContainer GetContainer() => null;
        public virtual void UninstallControls() { }
        /// <summary>Registration is Office's; nothing is registered here.</summary>
        public static void ADXRegister(Type t) { }
        public static void ADXUnregister(Type t) { }

        /// <summary>Called by the host once it has loaded the add-in.</summary>
        public void Connect(object hostApplication)
        {
            HostApplication = hostApplication;
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Command bar and ribbon controls: properties, children and the click events.</summary>
    public class ADXControl : Component, IRibbonControl
    {
        public ADXControl(IContainer container) { container.Add(this); }
        public string Caption { get; set; }
        public string Id { get; set; }
        public string IdMso { get; set; }
        public string ControlTag { get; set; }
        public string InsertAfterIdMso { get; set; }
        public int Before { get; set; }
        public bool BeginGroup { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public int Image { get; set; } = -1;
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public List<ADXControl> Controls { get; } = new List<ADXControl>();
        public List<string> ContextMenuNames { get; } = new List<string>();
        public event ADXClick_EventHandler Click;
        public event ADXRibbonOnAction_EventHandler OnClick;
        public bool Clickable => Click != null || OnClick != null;

        /// <summary>What Office does when the user clicks the control.</summary>
        public void PerformClick()
        {
            Click?.Invoke(this);
            OnClick?.Invoke(this, this, false);
        }
    }

    public class ADXOlExplorerMainMenu : ADXControl
    {
        public ADXOlExplorerMainMenu(IContainer c) : base(c) { }
        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public bool UseForRibbon { get; set; }
    }
    public class ADXCommandBarPopup : ADXControl { public ADXCommandBarPopup(IContainer c) : base(c) { } }
    public class ADXCommandBarButton : ADXControl { public ADXCommandBarButton(IContainer c) : base(c) { } }
    public class ADXRibbonTab : ADXControl { public ADXRibbonTab(IContainer c) : base(c) { } }
    public class ADXRibbonGroup : ADXControl { public ADXRibbonGroup(IContainer c) : base(c) { } }
    public class ADXRibbonButton : ADXControl { public ADXRibbonButton(IContainer c) : base(c) { } }
    public class ADXRibbonSplitButton : ADXControl { public ADXRibbonSplitButton(IContainer c) : base(c) { } }
    public class ADXRibbonMenu : ADXControl { public ADXRibbonMenu(IContainer c) : base(c) { } }
    public class ADXRibbonMenuSeparator : ADXControl { public ADXRibbonMenuSeparator(IContainer c) : base(c) { } }
    public class ADXRibbonContextMenu : ADXControl { public ADXRibbonContextMenu(IContainer c) : base(c) { } }

    public class ADXOlItemSendEventArgs : EventArgs
    {
        public ADXOlItemSendEventArgs(object item) { Item = item; }
        public object Item { get; }
        public bool Cancel { get; set; }
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container) { container.Add(this); }
        public event ADXOlItemSend_EventHandler ItemSend;
        public event EventHandler Quit;
        /// <summary>Raised by the host when a mail is sent; returns whether the send was cancelled.</summary>
        public bool RaiseItemSend(object item)
        {
            ADXOlItemSendEventArgs e = new ADXOlItemSendEventArgs(item);
            ItemSend?.Invoke(this, e);
            return e.Cancel;
        }
        public void RaiseQuit() { Quit?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>Forwards ItemAdd of the folder it is connected to.</summary>
    public class ADXOutlookItemsEvents
    {
        public ADXOutlookItemsEvents(ADXAddinModule module) { }
        public void ConnectTo(object folder, bool eventsEnabled, bool ownsFolder)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder mapiFolder = (Microsoft.Office.Interop.Outlook.MAPIFolder)folder;
            mapiFolder.Items.ItemAdd += item => ItemAdd(item, mapiFolder);
        }
        public virtual void ItemAdd(object item, object sourceFolder) { }
    }
}

namespace AddinExpress.OL
{
    public enum ADXOlInspectorItemTypes { olMail = 1 }
    public enum ADXOlInspectorLayout { BottomSubpane = 3 }
    public enum ADXOlInspectorMode { Compose = 1, Read = 2 }

    public class ADXOlForm : Form
    {
        public delegate void BeforeFormShow_EventHandler();
        public event BeforeFormShow_EventHandler ADXBeforeFormShow;
        public object InspectorObj { get; set; }
        internal void RaiseBeforeFormShow() { ADXBeforeFormShow?.Invoke(); }
    }

    public class ADXOlFormsCollectionItem : Component
    {
        private readonly List<ADXOlForm> forms = new List<ADXOlForm>();
        public ADXOlFormsCollectionItem(IContainer container) { container.Add(this); }
        public string FormClassName { get; set; }
        public ADXOlInspectorItemTypes InspectorItemTypes { get; set; }
        public ADXOlInspectorLayout InspectorLayout { get; set; }
        public ADXOlInspectorMode InspectorMode { get; set; }
        public int FormInstanceCount => forms.Count;
        public ADXOlForm FormInstances(int index) => forms[index];

        internal ADXOlForm Create(Type formType, object inspector)
        {
            ADXOlForm form = (ADXOlForm)Activator.CreateInstance(formType);
            form.InspectorObj = inspector;
            form.TopLevel = false; // embedded in the inspector window
            form.FormBorderStyle = FormBorderStyle.None;
            form.Disposed += (s, e) => forms.Remove(form);
            forms.Add(form);
            form.RaiseBeforeFormShow();
            return form;
        }
    }

    public class ADXOlFormsCollection : CollectionBase
    {
        public ADXOlFormsCollectionItem this[int index] => (ADXOlFormsCollectionItem)List[index];
        public int Add(ADXOlFormsCollectionItem item) => List.Add(item);
    }

    public class ADXOlFormsManager : Component
    {
        private AddinExpress.MSO.ADXAddinModule owner;
        public ADXOlFormsManager(IContainer container) { container.Add(this); }
        public ADXOlFormsCollection Items { get; } = new ADXOlFormsCollection();
        public void SetOwner(AddinExpress.MSO.ADXAddinModule module) { owner = module; }

        /// <summary>Called by the host when an inspector opens in the given mode; returns the forms to embed in it.</summary>
        public List<ADXOlForm> InspectorOpened(object inspector, ADXOlInspectorMode mode)
        {
            List<ADXOlForm> result = new List<ADXOlForm>();
            // Forms are chosen by InspectorMode alone; InspectorItemTypes and InspectorLayout are
            // not checked here, unlike Add-in Express, whose forms manager also matches the item
            // type of the inspector.
            foreach (ADXOlFormsCollectionItem item in Items)
                if (item.InspectorMode == mode)
                    result.Add(item.Create(owner.GetType().Assembly.GetType(item.FormClassName, true), inspector));
            return result;
        }
    }
}
