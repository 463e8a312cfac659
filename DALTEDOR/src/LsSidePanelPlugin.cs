/*
 * Registers a side panel that appears only in the client's built-in Live workspace in its normal
 * state and creates an LsSidePanelUserControl whenever one is needed; Init and Close do nothing.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace DALTEDOR
{
    public class LsSidePanelPlugin : SidePanelPlugin
    {
        /// <summary>
        /// Fixed id returned by Id, so the panel keeps the same identity on every load.
        /// </summary>
        internal static Guid LsSidePanel = new Guid("5bb92cf1-69f6-48ab-a963-d6f9abfbf580");// Unique id of the side panel

        public override void Init()
        {
        }

        public override void Close()
        {
        }

        public override SidePanelUserControl GenerateUserControl()
        {

            return new LsSidePanelUserControl();
        }
        public override Guid Id
        {
            get { return LsSidePanel; }

        }
        public override string Name
        {
            get { return "DALTEDOR remote enabled (not editable)"; }
        }

        public override List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions => new List<SidePanelPlaceDefinition>() { new SidePanelPlaceDefinition() { WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId, WorkSpaceStates = new List<WorkSpaceState>() { WorkSpaceState.Normal } } };
    }
}
