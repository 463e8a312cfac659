/*
 * Drives DALTEDOR's client side through the shared PluginHost fixture. One test clicks the single
 * view-item toolbar button on a tile and checks what the tile then shows for a dark camera and for
 * none. The other adds a camera and an event to the configuration and checks that a
 * configuration-changed message makes the plug-in read both lists again. Both tests change state
 * that every class of the collection shares (the global singleton, the main view, the
 * configuration) and put it back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALTEDOR.Global;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using Xunit;

namespace PluginTests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another on the same PluginHost, so these
    /// tests may change global state as long as they restore it.
    /// </summary>
    [Collection("Plugins")]
    public class ClientPluginTests
    {
        private readonly PluginHost host;
        /// <summary>
        /// xUnit hands in the collection's single PluginHost, which holds the running DALTEDOR
        /// definition.
        /// </summary>
        public ClientPluginTests(PluginHost host) { this.host = host; }

        /// <summary>Selects the tile and clicks the toolbar button on it, as the host does.</summary>
        private void ClickDarkControl(Item window, int index)
        {
            Host.SelectTile(window, index);
            // Single() fails the test unless DALTEDOR offers exactly one toolbar plug-in; a fresh
            // instance is generated for every click.
            ViewItemToolbarPluginInstance button = host.Daltedor.ViewItemToolbarPlugins.Single().GenerateViewItemToolbarPluginInstance();
            // The instance is bound to tile index of the window's first view and to the window,
            // then activated as a click on it would.
            button.Init(window.GetChildren()[0].GetChildren()[index], window);
            button.Activate();
        }

        [Fact]
        public void DarkControlPutsTheDarkCameraOrAnEmptyTileInTheSelectedTile()
        {
            Item window = Configuration.Instance.GetItem(new Guid("00000000-0000-0000-0000-000000000401"), Kind.Window);
            var view = (ViewAndLayoutItem)window.GetChildren()[0];
            // Tile 1 is the one the toolbar button changes; its camera is saved so the finally
            // block can rebuild it.
            Item tile = view.GetChildren()[1];
            string camera = tile.Properties["CurrentCameraId"];
            try
            {
                // daltedor.ini [Matrix] Dark = 3 (Halle in cameras.ini) as startup reads it and Init derives
                // the dark camera from it; Init cannot run twice.
                global.Instance.iDark = 3;
                // The global camera list is keyed by the cameras.ini number, so key "3" gives the
                // camera with id ending in 103, which cameras.ini names Halle.
                global.Instance.m_sDarkCamera = global.Instance.m_mGlobalCameraList["3"].FQID.ObjectId.ToString();
                ClickDarkControl(window, 1);
                Assert.Equal("00000000-0000-0000-0000-000000000103", tile.Properties["CurrentCameraId"]);
                Assert.Equal(ViewAndLayoutItem.CameraBuiltinId.ToString(), tile.Properties["ViewItemId"]);
                Assert.Equal("Halle", tile.Name);

                // Dark = 0: the tile is emptied
                global.Instance.iDark = 0;
                global.Instance.m_sDarkCamera = "leer";
                ClickDarkControl(window, 1);
                Assert.Equal(ViewAndLayoutItem.EmptyBuiltinId.ToString(), tile.Properties["ViewItemId"]);
                Assert.Equal("", tile.Properties["CurrentCameraId"]);
            }
            finally
            {
                // Restores the no-dark-camera pair and re-inserts a camera tile with the saved
                // camera, so later tests see tile 1 as before.
                global.Instance.iDark = 0;
                global.Instance.m_sDarkCamera = "leer";
                view.InsertBuiltinViewItem(1, ViewAndLayoutItem.CameraBuiltinId, new Dictionary<string, string> { { "CameraId", camera } });
            }
        }

        [Fact]
        public void ConfigurationChangeReadsCamerasAndEventsAgain()
        {
            // The first camera item and first trigger-event item of the configuration serve as
            // parents for the new children.
            var cameras = (ConfigItem)Configuration.Instance.GetItemsByKind(Kind.Camera).First();
            var events = (ConfigItem)Configuration.Instance.GetItemsByKind(Kind.TriggerEvent).First();
            ConfigItem camera = cameras.AddChild("Neue Kamera", Kind.Camera, FolderType.No);
            ConfigItem trigger = events.AddChild("Neues Ereignis", Kind.TriggerEvent, FolderType.No);
            string cameraId = camera.FQID.ObjectId.ToString(), eventId = trigger.FQID.ObjectId.ToString();
            // Only log entries after this count are searched at the end.
            int logged = EnvironmentManager.Instance.MessageLog.Count;
            try
            {
                // Proves the camera list is not filled until the configuration-changed message
                // arrives.
                Assert.False(global.Instance.m_mCameraList.ContainsKey(cameraId));
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.ConfigurationChangedIndication));
                Assert.Equal("Neue Kamera", global.Instance.m_mCameraList[cameraId].Name);
                Assert.Equal("Neues Ereignis", global.Instance.m_mEventList[eventId].Name);
                // cameras.ini is written once: the camera order (and the presets read by it) stays
                Assert.Equal(new[] { "1", "2", "3", "4" }, global.Instance.m_mGlobalCameraList.Keys);
                // Camera 101 keeps its two presets (Tor and Schranke in presets.ini), keyed by the
                // camera id followed by an underscore.
                Assert.Equal(2, global.Instance.m_mPtzPosList.Keys.Count(k => k.StartsWith("00000000-0000-0000-0000-000000000101_")));
            }
            finally
            {
                cameras.RemoveChild(camera);
                events.RemoveChild(trigger);
                // A second change message after removing the items makes the lists drop them
                // again.
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.ConfigurationChangedIndication));
            }
            Assert.False(global.Instance.m_mCameraList.ContainsKey(cameraId));
            Assert.False(global.Instance.m_mEventList.ContainsKey(eventId));
            // The log is locked while it is enumerated, as the other readers here do; no entry
            // from either reread may mention an ExceptionDialog.
            lock (EnvironmentManager.Instance.MessageLog)
                Assert.DoesNotContain(EnvironmentManager.Instance.MessageLog.Skip(logged), l => l.Contains("ExceptionDialog"));
        }
    }
}
