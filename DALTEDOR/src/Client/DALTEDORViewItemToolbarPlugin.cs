using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using DALTEDOR.Global;

namespace DALTEDOR.Client
{

    internal class DALTEDORViewItemToolbarPluginInstance : ViewItemToolbarPluginInstance
    {
        private Item _viewItemInstance;

        private Item _window;


        /// <summary>
        /// Initialise the instance with this method. Creation is done when camera has been decided.
        /// </summary>
        /// <param name="viewItemInstance">The ViewItemInstance where this Toolabar belongs to.</param>
        /// <param name="window">The Window (Floating or Main Window) where the view item belongs to</param>
        public override void Init(Item viewItemInstance, Item window)
        {
            _viewItemInstance = viewItemInstance;
            if (window != null)
            {
                _window = window;
            }

            // This is where you may change title and tooltip and icon (size 19x19 pixels)
            Title = "SDCplugin";

            Tooltip = "DALTEDOR tooltip";
            Icon = global::DALTEDOR.Properties.Resources.dark_control.ToBitmap(); ;
            _viewItemInstance = viewItemInstance;
            _window = window;

            // These later assignments replace the title and tooltip set above, so they are what
            // the button shows.
            Title = "Remove camera";
            Tooltip = "Click to remove camera from view.";
            Icon = global::DALTEDOR.Properties.Resources.dark_control.ToBitmap(); ;

        }

        public override void Activate()
        {

            int index;

            // Assumes the window has at least one child. An empty window throws here.
            ViewAndLayoutItem viewLayout = (ViewAndLayoutItem) _window.GetChildren()[0];
            List<Item> viewItem = viewLayout.GetChildren();
            string camguid = "";
            ViewAndLayoutItem pViewAndLayout = null;

            Dictionary<string, string> properties = new Dictionary<string, string>();

            pViewAndLayout = (ViewAndLayoutItem)(global.Instance.ActiveLayout);
            // A missing or unparsable "Index" leaves index at 0, so the first tile of the layout
            // is replaced.
            int.TryParse(_viewItemInstance.Properties["Index"], NumberStyles.Number, CultureInfo.InvariantCulture, out index);

            // A dark camera number of 0 means clear the tile. camguid stays empty, so nothing more
            // happens after the empty item is inserted.
            if ((global.Instance.iDark == 0))
            {

                
                Dictionary<string, string> dkproperties = new Dictionary<string, string>();
                // The view layout may only be changed on the UI thread, so the insert is
                // marshalled there.
                ClientControl.Instance.CallOnUiThread(delegate { viewLayout.InsertBuiltinViewItem(index, ViewAndLayoutItem.EmptyBuiltinId, dkproperties); });
                
            }
            else if (global.Instance.m_mGlobalCameraList.ContainsKey(global.Instance.iDark.ToString()))
            {
                camguid = global.Instance.m_mGlobalCameraList[global.Instance.iDark.ToString()].FQID.ObjectId.ToString();
            }
            else
            {
                return;
            }

            if (camguid != "")
            {
                // Keeps only the text before the first underscore. For example, "abc_2" becomes
                // "abc".
                string[] stringSeparators = new string[] { "_" };
                var temp = camguid.Split(stringSeparators, StringSplitOptions.None);
                camguid = (temp.Length == 0) ? "" : temp[0];
            }
            if (!String.IsNullOrEmpty(camguid))
            {
                // set up a view item builtin properties here.
                properties.Add("CameraId", camguid);

                try
                {
                    // Camera tiles go into the global active layout, while cleared tiles go into
                    // the window's first layout.
                    ClientControl.Instance.CallOnUiThread(delegate { pViewAndLayout.InsertBuiltinViewItem(index, ViewAndLayoutItem.CameraBuiltinId, properties); });
                }
                catch (ThreadAbortException e)
                {
                    Trace.WriteLine("Dark control: ThreadAbortException" + e.ToString());
                    // Without ResetAbort, the runtime raises the abort again when this catch block
                    // ends.
                    Thread.ResetAbort();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Dark control: Exception" + e.ToString());
                }
            }
        }
        /// <summary>
        /// close the instance.
        /// </summary>
        public override void Close()
        {
            //ignore at this moment.
        }
    }

    internal class DALTEDORViewItemToolbarPlugin : ViewItemToolbarPlugin
    {

        /// <summary>
        /// This id must stay unique and unchanged, because the client identifies the plugin by it.
        /// </summary>
        private static readonly Guid PluginId = new Guid("FC698CAF-0503-4FC7-87BA-CE9D3212D7D9");

        /// <summary>
        /// The Id of the toolbar plugin - must be unique
        /// </summary>
        public override System.Guid Id
        {
            get { return PluginId; }
        }

        /// <summary>
        /// The name of the toolbar plugin
        /// </summary>
        public override string Name
        {
            get { return "Dark control toolbar plugin"; }
        }

        /// <summary>
        /// Define how overflow items should be handled.
        /// </summary>
        public override ToolbarPluginOverflowMode ToolbarPluginOverflowMode
        {
            // The button is shown only in the tile's overflow menu, never directly on the toolbar.
            get { return ToolbarPluginOverflowMode.AlwaysInOverflow; }
        }

        public override void Init()
        {
            // Only camera tiles in the Live and Playback workspaces get the button, and only in
            // the normal workspace state.
            ViewItemToolbarPlaceDefinition.ViewItemIds = new List<Guid> ( new Guid[] {
                                                            ViewAndLayoutItem.CameraBuiltinId
                                                        });
            ViewItemToolbarPlaceDefinition.WorkSpaceIds = new List<Guid> ( new Guid[] { 
                                                            ClientControl.LiveBuildInWorkSpaceId, 
                                                            ClientControl.PlaybackBuildInWorkSpaceId
                                                        });
            ViewItemToolbarPlaceDefinition.WorkSpaceStates = new List<WorkSpaceState> ( new WorkSpaceState[] { 
                                                            WorkSpaceState.Normal
                                                        });
        }

        public override void Close()
        {
            //ignore at this moment.
        }
        
        /// <summary>
        /// Generate a Toolbar Plugin instance - which are bound to each individual ViewItem 
        /// which are displaying a camera
        /// </summary>
        public override ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance()
        {
            DALTEDORViewItemToolbarPluginInstance instance = new DALTEDORViewItemToolbarPluginInstance();
            return instance;
        }
	}
}
