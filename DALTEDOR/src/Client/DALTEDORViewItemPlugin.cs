/*
 * Registers the DALTEDOR view item type with the client under the Id taken from
 * DALTEDORDefinition, with a tree icon and a display name. The constructor, Init and Close only
 * write trace lines; each view item's work is done by the manager this plugin hands out.
 */
using System;
using VideoOS.Platform.Client;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Diagnostics;
using DALTEDOR.Global;

namespace DALTEDOR.Client
{
    /// <summary>
    /// Registers the DALTEDOR view item with the client. Each view item receives its own manager from
    /// GenerateViewItemManager.
    /// </summary>
    public class DALTEDORViewItemPlugin: ViewItemPlugin
    {
        public DALTEDORViewItemPlugin() : base()
        {
            Trace.WriteLine("() User logged in");
        }

        public override void Init()
        {
            Trace.WriteLine("()init User logged in");
        }

        public override void Close()
        {
            Trace.WriteLine("()close User logged out");
        }

        public override Guid Id
        {
            get { return DALTEDORDefinition.DALTEDORViewItemPlugin; }
        }


        public override Image Icon
        {
            get { return DALTEDORDefinition.TreeNodeImage; }
        }

        public override string Name
        {
            get { return "SDCplugin"; }
        }

        /// <summary>
        /// Returns a fresh manager on every call, and this plugin keeps no reference to it.
        /// </summary>
        public override ViewItemManager GenerateViewItemManager()
        {
            return new DALTEDORViewItemManager();
        }
    }
}
