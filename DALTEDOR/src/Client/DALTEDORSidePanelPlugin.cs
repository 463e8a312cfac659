using System;
using System.Collections.Generic;
using VideoOS.Platform.Client;
using VideoOS.Platform;

namespace DALTEDOR.Client
{
	/// <summary>
	/// SidePanel for DALTEDOR
	/// </summary>
	public class DALTEDORSidePanelPlugin : SidePanelPlugin
	{
        private List<SidePanelPlaceDefinition> _sidePanelPlaceDefinitions = null;

        #region Public Methods

        /// <summary>
		/// Just Init
		/// </summary>
		public override void Init()
		{
            _sidePanelPlaceDefinitions = new List<SidePanelPlaceDefinition>();
            _sidePanelPlaceDefinitions.Add(new SidePanelPlaceDefinition { WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId, WorkSpaceStates = new List<WorkSpaceState> { WorkSpaceState.Maximized } });

        }

        /// <summary>
        /// Close 
        /// </summary>
        public override void Close()
		{

        }

        /// <summary>
        /// Returns GenerateWpfUserControl
        /// </summary>
        public override SidePanelWpfUserControl GenerateWpfUserControl()
        {
            // Returns a new control on every call; no instance is cached.
            return new DALTEDORSidePanelWpfUserControl();
        }

        #endregion

        #region Properties 

        /// <summary>
        /// This serves the purpose of UId. Make sure this is unique.
        /// Returns Guid
        /// </summary>
        public override Guid Id
        {
            // Must stay unique among plug-ins. The value comes from DALTEDORDefinition.
            get { return DALTEDORDefinition.DALTEDORSidePanel; }
        }

        /// <summary>
        /// This will show under sidepanel options.
        /// Returns string
        /// </summary>
        public override string Name
        {
            get { return "DALTEDOR Side panel"; }
        }

        /// <summary>
        /// SidePanelPlaceDefinitions
        /// Returns List<SidePanelPlaceDefinition>
        /// </summary>
        public override List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions
        {
            // Builds a new list on each read. The panel is offered only in the Live workspace in
            // its Normal state.
            get { return new List<SidePanelPlaceDefinition>() { new SidePanelPlaceDefinition { WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId, WorkSpaceStates = new List<WorkSpaceState> { WorkSpaceState.Normal } } }; }
        }

        #endregion
    }
}
