/*
 * Registers a settings panel with the client and stores its one setting through the base plugin's
 * property store. Init loads the stored properties. GenerateUserControl builds a
 * DALTEDORSettingsPanelControl that is wired back to this plugin. That control writes its text box
 * through SetProperty and calls TrySaveChanges on every edit, so the properties are saved again
 * after each change.
 */
using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using System.Collections.Generic;
using System;
using System.Net.NetworkInformation;
using System.Windows;

namespace DALTEDOR.Client
{
    public class DALTEDORSettingsPanelPlugin:SettingsPanelPlugin
    {
        private List<SidePanelPlaceDefinition> _sidePanelPlaceDefinitions = null;
        private UserControl _userControl;

        public DALTEDORSettingsPanelPlugin()
        {
        }

        public override System.Guid Id
        {
            get { return DALTEDORDefinition.DALTEDORSettingsPanel; }
        }

        public override string Title
        {
            get { return "SDCplugin"; }
        }

        public override void Close()
        {
        }

        public override void CloseUserControl()
        {
            _userControl = null;
        }

        /// <summary>
        /// A new control is built on each call. Its constructor reads the property through
        /// GetProperty, so it shows the value that Init loaded.
        /// </summary>
        public override UserControl GenerateUserControl()
        {
            _userControl = new DALTEDORSettingsPanelControl(this);
            return _userControl;
        }

        /// <summary>
        /// Properties are loaded here. DALTEDORSettingsPanelControl reads them with GetProperty when it
        /// is created.
        /// </summary>
        public override void Init()
        {
            _sidePanelPlaceDefinitions = new List<SidePanelPlaceDefinition>();
            _sidePanelPlaceDefinitions.Add(new SidePanelPlaceDefinition { WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId, WorkSpaceStates = new List<WorkSpaceState> { WorkSpaceState.Normal } });
            _sidePanelPlaceDefinitions.Add(new SidePanelPlaceDefinition { WorkSpaceId = ClientControl.PlaybackBuildInWorkSpaceId, WorkSpaceStates = new List<WorkSpaceState> { WorkSpaceState.Normal } });

            base.LoadProperties(false);
        }

        /// <summary>
        /// Always reports success with an empty message, so the settings control never reaches its
        /// MessageBox.
        /// </summary>
        public override bool TrySaveChanges(out string errorMessage)
        {
            // triggers the save of the configuration
            base.SaveProperties(false);

            errorMessage = string.Empty;
            return true;
        }
    }
}
