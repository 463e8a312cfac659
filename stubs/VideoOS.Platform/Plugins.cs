// Stand-in for the plug-in base classes of the VideoOS.Platform SDK that the host client provides; only the members the plug-ins use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;

namespace VideoOS.Platform
{
    public abstract class PluginDefinition
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
        public virtual Guid SharedNodeId { get { return Guid.Empty; } }
        public virtual string Manufacturer { get { return ""; } }
        public virtual string VersionString { get { return ""; } }
        public virtual Image Icon { get { return null; } }
        public virtual List<string> PluginDefinedMessageIds { get { return null; } }
        public virtual List<SecurityAction> SecurityActions { get { return null; } set { } }
        public virtual List<ItemNode> ItemNodes { get { return null; } }
        public virtual ICollection<TabPlugin> TabPlugins { get { return null; } }
        public virtual List<ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins { get { return null; } }
        public virtual System.Windows.Forms.UserControl GenerateUserControl() { return null; }
        public virtual bool UserControlFillEntirePanel { get { return false; } }
        public virtual List<ViewItemPlugin> ViewItemPlugins { get { return null; } }
        public virtual Collection<SettingsPanelPlugin> SettingsPanelPlugins { get { return null; } }
        public virtual List<SidePanelPlugin> SidePanelPlugins { get { return null; } }
        public virtual List<WorkSpacePlugin> WorkSpacePlugins { get { return null; } }
        public virtual List<ViewItemToolbarPlugin> ViewItemToolbarPlugins { get { return null; } }
        public virtual List<WorkSpaceToolbarPlugin> WorkSpaceToolbarPlugins { get { return null; } }
        public virtual List<ViewLayout> ViewLayouts { get { return null; } }
        public virtual List<BackgroundPlugin> BackgroundPlugins { get { return null; } }
    }
}

namespace VideoOS.Platform.Client
{
    public enum WorkSpaceState { Normal, Maximized }

    public enum ToolbarPluginOverflowMode { AsNeeded, AlwaysInOverflow }

    public abstract class ViewItemPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual Image Icon { get { return null; } }
        public virtual bool HideSetupItem { get { return false; } }
        public abstract void Init();
        public abstract void Close();
        public abstract ViewItemManager GenerateViewItemManager();
    }

    /// <summary>
    /// One per view item; its properties are kept by name as strings.
    /// </summary>
    public class ViewItemManager
    {
        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        public ViewItemManager(string name)
        {
        }

        public event EventHandler PropertyChangedEvent;

        public string GetProperty(string key)
        {
            string value;
            return _properties.TryGetValue(key, out value) ? value : null;
        }

        public void SetProperty(string key, string value)
        {
            _properties[key] = value;
        }

        public ICollection GetPropertyKeys()
        {
            return _properties.Keys;
        }

        /// <summary>
        /// Does nothing in this stub, so values set with SetProperty last only as long as this
        /// manager object; the SDK stores them with the view item in the configuration.
        /// </summary>
        public void SaveProperties()
        {
        }

        public virtual void PropertiesLoaded()
        {
        }

        public virtual ViewItemWpfUserControl GenerateViewItemWpfUserControl() { return null; }
        public virtual PropertiesWpfUserControl GeneratePropertiesWpfUserControl() { return null; }
    }

    public class ViewItemWpfUserControl : System.Windows.Controls.UserControl
    {
        private bool _selected;

        public WindowInformation WindowInformation { get; set; }
        public virtual bool Maximizable { get { return false; } }
        public virtual bool Selectable { get { return false; } }
        public virtual bool ShowToolbar { get { return true; } }
        public virtual bool Selected { get { return _selected; } set { _selected = value; } }
        public event EventHandler ClickEvent;
        public event EventHandler DoubleClickEvent;
        public virtual void Init() { }
        public virtual void Close() { }
        public virtual void Print() { }
        protected void Print(string name, string information, string cameraName = null) { }
        protected void FireClickEvent() { ClickEvent?.Invoke(this, EventArgs.Empty); }
        protected void FireDoubleClickEvent() { DoubleClickEvent?.Invoke(this, EventArgs.Empty); }
    }

    public class PropertiesWpfUserControl : System.Windows.Controls.UserControl { public virtual void Init() { } public virtual void Close() { } }

    public class SidePanelPlaceDefinition
    {
        public Guid WorkSpaceId { get; set; }
        public List<WorkSpaceState> WorkSpaceStates { get; set; }
    }

    public abstract class SidePanelPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions { get; }
        public abstract void Init();
        public abstract void Close();
        public virtual SidePanelUserControl GenerateUserControl() { return null; }
        public virtual SidePanelWpfUserControl GenerateWpfUserControl() { return null; }
    }

    public class SidePanelUserControl : System.Windows.Forms.UserControl { public virtual void Init() { } public virtual void Close() { } }

    public class SidePanelWpfUserControl : System.Windows.Controls.UserControl { public virtual void Init() { } public virtual void Close() { } }

    /// <summary>
    /// Its properties are kept by name as strings, like those of a view item.
    /// </summary>
    public abstract class SettingsPanelPlugin
    {
        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        public abstract Guid Id { get; }
        public abstract string Title { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract System.Windows.Controls.UserControl GenerateUserControl();
        public abstract void CloseUserControl();
        public abstract bool TrySaveChanges(out string errorMessage);

        public string GetProperty(string key)
        {
            string value;
            return _properties.TryGetValue(key, out value) ? value : null;
        }

        public void SetProperty(string key, string value)
        {
            _properties[key] = value;
        }

        /// <summary>
        /// LoadProperties and SaveProperties do nothing in this stub, so the properties start empty
        /// and are never kept; in the SDK they read and write the settings on the server, private
        /// to the user when userPrivate is true.
        /// </summary>
        protected void LoadProperties(bool userPrivate)
        {
        }

        protected void SaveProperties(bool userPrivate)
        {
        }
    }

    public class ViewItemToolbarPlaceDefinition
    {
        public List<Guid> ViewItemIds { get; set; }
        public List<Guid> WorkSpaceIds { get; set; }
        public List<WorkSpaceState> WorkSpaceStates { get; set; }
    }

    public abstract class ViewItemToolbarPlugin
    {
        private ViewItemToolbarPlaceDefinition _placeDefinition = new ViewItemToolbarPlaceDefinition();

        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual ToolbarPluginOverflowMode ToolbarPluginOverflowMode { get { return ToolbarPluginOverflowMode.AsNeeded; } }
        public ViewItemToolbarPlaceDefinition ViewItemToolbarPlaceDefinition { get { return _placeDefinition; } }
        public abstract void Init();
        public abstract void Close();
        public abstract ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance();
    }

    /// <summary>
    /// One button of a view item's toolbar; Activate is its click.
    /// </summary>
    public abstract class ViewItemToolbarPluginInstance
    {
        public string Title { get; set; }
        public string Tooltip { get; set; }
        public Image Icon { get; set; }
        public abstract void Init(Item viewItemInstance, Item window);
        public abstract void Activate();
        public abstract void Close();
    }

    /// <summary>
    /// A view layout offered to the operator; the rectangles are tiles on a 1000 x 1000 area.
    /// </summary>
    public abstract class ViewLayout
    {
        public abstract Guid Id { get; }
        public abstract string DisplayName { get; }
        public abstract Rectangle[] Rectangles { get; }
    }

    public abstract class WorkSpacePlugin
    {
    }

    public abstract class WorkSpaceToolbarPlugin
    {
    }
}

namespace VideoOS.Platform.Admin
{
    public enum Category { None, Text }

    public enum ItemsAllowed { Single, Many }

    public abstract class ItemManager
    {
    }

    /// <summary>
    /// A kind of item the plug-in offers in the administration tree.
    /// </summary>
    public class ItemNode
    {
        public ItemNode(Guid kind, Guid parentKind, string sideMenuName, Image sideMenuImage, string name, Image image,
            Category category, bool includeInExport, ItemsAllowed itemsAllowed, ItemManager itemManager, List<ItemNode> childItemNodes)
        {
            Kind = kind;
            Name = name;
            ItemManager = itemManager;
        }

        public Guid Kind { get; private set; }
        public string Name { get; private set; }
        public ItemManager ItemManager { get; private set; }
    }

    public class SecurityAction
    {
    }

    public abstract class TabPlugin
    {
    }

    public abstract class ToolsOptionsDialogPlugin
    {
    }
}

namespace VideoOS.Platform.Background
{
    public abstract class BackgroundPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
    }
}
