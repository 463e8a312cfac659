// Stand-in for the host client program (the video management client) that loads the two plug-ins.
// Reads a site file (stubs/VideoOS.Platform/Site.cs), loads MIPPlugins/<name>/<name>.dll beside the exe,
// creates and initialises each PluginDefinition and the plug-ins it offers, and shows in a plain WinForms
// window: left the side panels (WinForms ones shown, WPF ones by name), in the middle the shown window's
// view as tiles (click = select the tile; right-click or "..." = the toolbar plug-ins' buttons and the
// plug-ins' view items to put in the tile; a plug-in's view item shows its properties), right
// the workspace switch (click Live or Playback = show it), every window with its view, items and state
// (click = show its view) and the plug-ins (click an item node = its admin page), below the message log
// (also written to the log file). Closes the plug-ins on exit.
// Run: cd build && MONO_IOMAP=all mono SmartClient.exe [site file (site.xml)] [message log (messages.log)]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;

namespace SmartClient
{
    public class MainForm : Form
    {
        private readonly List<PluginDefinition> definitions = new List<PluginDefinition>();
        private readonly List<BackgroundPlugin> backgroundPlugins = new List<BackgroundPlugin>();
        private readonly List<ViewItemPlugin> viewItemPlugins = new List<ViewItemPlugin>();
        private readonly List<ViewItemToolbarPlugin> toolbarPlugins = new List<ViewItemToolbarPlugin>();
        private readonly List<SidePanelPlugin> sidePanelPlugins = new List<SidePanelPlugin>();
        /// <summary>
        /// Settings panels are initialised but never shown in this stub, while the real host client
        /// lists them in its settings dialog.
        /// </summary>
        private readonly List<SettingsPanelPlugin> settingsPanelPlugins = new List<SettingsPanelPlugin>();
        private readonly List<ItemNode> itemNodes = new List<ItemNode>();
        private readonly List<ViewLayout> viewLayouts = new List<ViewLayout>();
        private readonly List<SidePanelUserControl> sidePanelControls = new List<SidePanelUserControl>();
        private readonly List<ViewItemToolbarPluginInstance> toolbarInstances = new List<ViewItemToolbarPluginInstance>();

        private readonly Panel sidePanels = new Panel { Dock = DockStyle.Left, Width = 340, AutoScroll = true };
        private readonly Panel view = new Panel { Dock = DockStyle.Fill };
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Right, Width = 380 };
        private readonly TreeNode workSpacesNode = new TreeNode("Workspace");
        private readonly TreeNode windowsNode = new TreeNode("Windows");
        private readonly TreeNode pluginsNode = new TreeNode("Plug-ins");
        private readonly ListBox log = new ListBox { Dock = DockStyle.Bottom, Height = 200, HorizontalScrollbar = true };
        private Item shown, lastSelected;
        private int refreshPending;

        public MainForm()
        {
            Text = "Host stand-in: " + VideoOS.Platform.Site.SiteItem.Name;
            Size = new Size(1280, 1000);
            Controls.AddRange(new Control[] { view, tree, sidePanels, log });
            tree.Nodes.AddRange(new[] { workSpacesNode, windowsNode, pluginsNode });
            workSpacesNode.Nodes.Add("Live", "Live").Tag = ClientControl.LiveBuildInWorkSpaceId;
            workSpacesNode.Nodes.Add("Playback", "Playback").Tag = ClientControl.PlaybackBuildInWorkSpaceId;
            workSpacesNode.Expand();
            tree.NodeMouseClick += (s, e) =>
            {
                if (e.Node.Tag is Item window) { shown = window; ScheduleRefresh(); }
                else if (e.Node.Tag is Guid workSpace && workSpace != Host.ShownWorkSpace) Host.ShowWorkSpace(workSpace);
                else if (e.Node.Tag is ItemNode itemNode) ShowAdminPage(itemNode);
            };
            ClientControl.UiControl = this;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            lock (EnvironmentManager.Instance.MessageLog)
                log.Items.AddRange(EnvironmentManager.Instance.MessageLog.ToArray());
            EnvironmentManager.Instance.MessageLogged += Logged;
            Host.Changed += ScheduleRefresh;
            view.Resize += (s, a) => ScheduleRefresh();
            LoadPlugins();
            foreach (SidePanelPlugin panel in Enumerable.Reverse(sidePanelPlugins))
            {
                // Docked to the top: the last added is the topmost, hence the reverse order.
                SidePanelUserControl control = panel.GenerateUserControl();
                // A side panel without a WinForms control is only named in this stub; the real
                // host client also shows WPF side panels.
                var box = new GroupBox { Text = panel.Name + (control == null ? " (WPF, not shown)" : ""), Dock = DockStyle.Top, Height = control == null ? 40 : control.Height + 24 };
                if (control != null)
                {
                    control.Dock = DockStyle.Fill;
                    box.Controls.Add(control);
                    control.Init();
                    sidePanelControls.Add(control);
                }
                sidePanels.Controls.Add(box);
            }
            pluginsNode.ExpandAll();
            RefreshAll();
        }

        /// <summary>Loads MIPPlugins/X/X.dll (not the packages beside it), creates and initialises its plug-in definitions.</summary>
        private void LoadPlugins()
        {
            string folder = Path.Combine(Application.StartupPath, "MIPPlugins");
            // The packages a plug-in brings lie beside it (e.g. for its resources).
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string path = Directory.GetFiles(folder, new AssemblyName(e.Name).Name + ".dll", SearchOption.AllDirectories).FirstOrDefault();
                return path != null ? Assembly.LoadFrom(path) : null;
            };
            foreach (string dir in Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0])
            {
                string dll = Path.Combine(dir, Path.GetFileName(dir) + ".dll");
                if (!File.Exists(dll))
                    continue;
                foreach (Type type in Assembly.LoadFrom(dll).GetTypes().Where(t => t.IsSubclassOf(typeof(PluginDefinition)) && !t.IsAbstract))
                {
                    try
                    {
                        var definition = (PluginDefinition)Activator.CreateInstance(type);
                        definition.Init();
                        definitions.Add(definition);
                        EnvironmentManager.Instance.Log("Host", "loaded plug-in " + definition.Name + " from " + dll);
                        TreeNode node = pluginsNode.Nodes.Add(definition.Name);
                        Offer(node, "background", definition.BackgroundPlugins, backgroundPlugins, p => p.Name, p => p.Init());
                        Offer(node, "view item", definition.ViewItemPlugins, viewItemPlugins, p => p.Name, p => p.Init());
                        Offer(node, "toolbar", definition.ViewItemToolbarPlugins, toolbarPlugins, p => p.Name, p => p.Init());
                        Offer(node, "side panel", definition.SidePanelPlugins, sidePanelPlugins, p => p.Name, p => p.Init());
                        Offer(node, "settings panel", definition.SettingsPanelPlugins, settingsPanelPlugins, p => p.Title, p => p.Init());
                        Offer(node, "item node", definition.ItemNodes, itemNodes, p => p.Name, p => { });
                        Offer(node, "view layout", definition.ViewLayouts, viewLayouts, p => p.DisplayName, p => { });
                    }
                    catch (Exception ex)
                    {
                        EnvironmentManager.Instance.Log("Host", type.FullName + " failed: " + ex);
                    }
                }
            }
        }

        private static void Offer<T>(TreeNode node, string what, IEnumerable<T> parts, List<T> all, Func<T, string> name, Action<T> init)
        {
            foreach (T part in parts ?? new T[0])
            {
                init(part);
                all.Add(part);
                node.Nodes.Add(what + ": " + name(part)).Tag = part;
            }
        }

        /// <summary>An item node's page: the definition's user control, as the administration client shows it.</summary>
        private void ShowAdminPage(ItemNode itemNode)
        {
            UserControl page = definitions.First(d => d.ItemNodes.Contains(itemNode)).GenerateUserControl();
            if (page == null)
                return;
            page.Dock = DockStyle.Fill;
            var form = new Form { Text = itemNode.Name, Size = new Size(Math.Max(page.Width, 400) + 20, Math.Max(page.Height, 300) + 40) };
            form.Controls.Add(page);
            form.Show(this);
        }

        private void Logged(string line)
        {
            BeginInvoke(new Action(() =>
            {
                log.Items.Add(line);
                log.TopIndex = log.Items.Count - 1;
            }));
            ScheduleRefresh();
        }

        /// <summary>Coalesces the many changes of one action into one refresh on the UI thread.</summary>
        private void ScheduleRefresh()
        {
            if (Interlocked.Exchange(ref refreshPending, 1) == 0)
                BeginInvoke(new Action(() => { refreshPending = 0; RefreshAll(); }));
        }

        private static string Prop(Item item, string key)
        {
            string value;
            return item.Properties.TryGetValue(key, out value) ? value : "";
        }

        private void RefreshAll()
        {
            List<Item> windows = Host.Windows;
            if (Host.SelectedWindow != lastSelected)
                shown = lastSelected = Host.SelectedWindow;
            if (shown == null || !windows.Contains(shown))
                shown = Host.SelectedWindow ?? windows.FirstOrDefault();

            tree.BeginUpdate();
            foreach (TreeNode node in workSpacesNode.Nodes)
                node.Text = node.Name + ((Guid)node.Tag == Host.ShownWorkSpace ? " (shown)" : "");
            windowsNode.Nodes.Clear();
            foreach (Item window in windows)
            {
                string state = (Prop(window, "Floating") == "yes" ? "floating" : "main") + ", " + (Prop(window, "State") == "" ? "Normal" : Prop(window, "State"))
                    + (window == Host.SelectedWindow ? ", selected" : "") + (window == shown ? ", shown" : "");
                TreeNode node = windowsNode.Nodes.Add(window.Name + " [" + state + "]");
                node.Tag = window;
                foreach (Item v in window.GetChildren())
                {
                    TreeNode viewNode = node.Nodes.Add("view " + v.Name);
                    foreach (Item tile in v.GetChildren())
                        viewNode.Nodes.Add(Prop(tile, "Index") + ": " + tile.Name);
                }
            }
            windowsNode.ExpandAll();
            tree.EndUpdate();
            ShowView();
        }

        /// <summary>The shown window's view as tiles laid out from its layout rectangles.</summary>
        private void ShowView()
        {
            foreach (ViewItemToolbarPluginInstance instance in toolbarInstances)
                instance.Close();
            toolbarInstances.Clear();
            foreach (Control old in view.Controls.Cast<Control>().ToList())
                old.Dispose();
            var layout = shown?.GetChildren().FirstOrDefault() as ViewAndLayoutItem;
            if (layout == null)
                return;
            Rectangle[] rects = layout.Layout.Where(r => r.Width > 0 && r.Height > 0).ToArray();
            List<Item> tiles = layout.GetChildren();
            if (rects.Length == 0)
                return;
            int width = rects.Max(r => r.Right), height = rects.Max(r => r.Bottom);
            Item window = shown;
            for (int i = 0; i < tiles.Count && i < rects.Length; i++)
            {
                int index = i;
                Rectangle r = rects[i];
                // A plug-in's view item shows its properties under its name.
                bool plugin = viewItemPlugins.Any(p => p.Id.ToString() == Prop(tiles[i], "ViewItemId"));
                var tile = new Button
                {
                    Text = tiles[i].Name + (plugin ? "\n" + string.Join("\n", tiles[i].Properties.Select(p => p.Key + " = " + p.Value)) : ""),
                    TextAlign = plugin ? ContentAlignment.TopLeft : ContentAlignment.MiddleCenter,
                    Bounds = new Rectangle(r.X * view.Width / width, r.Y * view.Height / height, r.Width * view.Width / width - 4, r.Height * view.Height / height - 4),
                    BackColor = window == Host.SelectedWindow && index == Host.SelectedIndex ? Color.Gold : Color.Gainsboro,
                    ContextMenuStrip = Toolbar(tiles[i], window),
                };
                tile.Click += (s, e) => Host.SelectTile(window, index);
                if (tile.ContextMenuStrip != null)
                {
                    var more = new Button { Text = "...", Size = new Size(32, 22), Location = new Point(tile.Width - 36, 4) };
                    more.Click += (s, e) => tile.ContextMenuStrip.Show(more, new Point(0, more.Height));
                    tile.Controls.Add(more);
                }
                view.Controls.Add(tile);
            }
        }

        /// <summary>The buttons of the toolbar plug-ins placed on this kind of view item, and the plug-ins' view items to put in the tile (as in setup), as a menu.</summary>
        private ContextMenuStrip Toolbar(Item tile, Item window)
        {
            var menu = new ContextMenuStrip();
            Guid viewItemId;
            Guid.TryParse(Prop(tile, "ViewItemId"), out viewItemId);
            foreach (ViewItemToolbarPlugin plugin in toolbarPlugins)
            {
                List<Guid> ids = plugin.ViewItemToolbarPlaceDefinition.ViewItemIds;
                // Only the view item ids of the place definition are checked in this stub; the
                // real place definition also limits toolbar plug-ins by workspace.
                if (ids != null && !ids.Contains(viewItemId))
                    continue;
                ViewItemToolbarPluginInstance instance = plugin.GenerateViewItemToolbarPluginInstance();
                instance.Init(tile, window);
                toolbarInstances.Add(instance);
                // Toolbar plug-ins become context menu entries here, while the real host client
                // shows them as buttons in the view item's toolbar.
                menu.Items.Add(instance.Title, instance.Icon, (s, e) => instance.Activate()).ToolTipText = instance.Tooltip;
            }
            foreach (ViewItemPlugin plugin in viewItemPlugins)
                menu.Items.Add("View item: " + plugin.Name, plugin.Icon, (s, e) => ((ViewAndLayoutItem)tile.Parent).InsertViewItemPlugin(int.Parse(Prop(tile, "Index")), plugin, null));
            return menu.Items.Count > 0 ? menu : null;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            EnvironmentManager.Instance.MessageLogged -= Logged;
            Host.Changed -= ScheduleRefresh;
            foreach (ViewItemToolbarPluginInstance instance in toolbarInstances)
                instance.Close();
            foreach (SidePanelUserControl control in sidePanelControls)
                control.Close();
            foreach (BackgroundPlugin plugin in backgroundPlugins)
                plugin.Close();
            foreach (PluginDefinition definition in definitions)
                definition.Close();
            EnvironmentManager.Instance.Log("Host", "closed the plug-ins");
            base.OnFormClosing(e);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            string site = args.Length > 0 ? args[0] : Path.Combine(Application.StartupPath, "site.xml");
            EnvironmentManager.Instance.MessageLogFile = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Application.StartupPath, "messages.log"));
            File.WriteAllText(EnvironmentManager.Instance.MessageLogFile, "");
            // The stub takes its site from a local file, while the real host client logs in to a
            // management server.
            VideoOS.Platform.Site.Load(site);
            EnvironmentManager.Instance.Log("Host", "loaded site " + Path.GetFullPath(site));
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
