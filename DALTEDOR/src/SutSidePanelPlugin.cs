/*
 * Registers a side panel titled "SUT configuration" with the client plugin framework and places it
 * only in the built-in Live workspace in its Normal state; the framework obtains the panel's
 * content through GenerateUserControl, while Init and Close do nothing.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace DALTEDOR
{

    public class SutSidePanelPlugin : SidePanelPlugin
    {
        /// <summary>
        /// Fixed identifier returned by Id, so the panel keeps one identity across runs.
        /// </summary>
        internal static Guid SutSidePanel = new Guid("5ab92cf1-69f6-48ab-a963-d6f9aafbf580");

        public override void Init()
        {
        }

        public override void Close()
        {
        }

        /// <summary>
        /// Each call creates a new control; no reference to it is kept here.
        /// </summary>
        public override SidePanelUserControl GenerateUserControl()
        {
            return new SutSidePanelUserControl();
        }

        public override Guid Id => SutSidePanel;
        public override string Name => "SUT configuration";
        public override List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions
        {
            get
            {
                // A new single-entry list is built on every get.
                return new List<SidePanelPlaceDefinition>
                {
                    new SidePanelPlaceDefinition
                    {
                        WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId,
                        WorkSpaceStates = new List <WorkSpaceState>
                        {
                            WorkSpaceState.Normal
                        }
                    },
                };
            }
        }
    }
}
