/*
 * Registers the "Alarm-Viewer" view item with the client and creates a new
 * MibeToalarmViewItemManager for each view item placed. A fixed GUID identifies the plugin, and
 * the icon is loaded from resources on construction.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Util;
using System.Windows.Forms.Integration;

namespace MibeTo.Client
{
    public class MibeToalarmViewItemPlugin : VideoOS.Platform.Client.ViewItemPlugin
    {
        /// <summary>
        /// The field is static, so each construction overwrites it for every instance.
        /// </summary>
        protected internal static Image _treeNodeImage;

        public MibeToalarmViewItemPlugin()
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            string ns = myAssembly.GetName().Name;
            _treeNodeImage = MibeTo.Properties.Resources.Server;
        }


        public override Guid Id
        {
            // A new Guid is built on each read, but always from the same literal, so the plugin
            // keeps one identity.
            get { return new Guid("65C216DA-9CB3-5E03-B652-2452BB69AAE4"); }
        }

        public override System.Drawing.Image Icon
        {
            get { return _treeNodeImage; }
        }

        public override string Name
        {
            get { return "Alarm-Viewer"; }
        }

        public override bool HideSetupItem
        {
            get { return false; }
        }

        public override VideoOS.Platform.Client.ViewItemManager GenerateViewItemManager()
        {
            return new MibeToalarmViewItemManager();
        }

        public override void Init()
        {
        }

        public override void Close()
        {
        }
    }
}
