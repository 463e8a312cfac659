using System;
using VideoOS.Platform.Background;
using DALTEDOR.Global;

namespace DALTEDOR.Background
{
    /// <summary>
    /// Runs while the client runs. Its Close tells the log writers, the SUT listener and the
    /// selection handlers to stop.
    /// </summary>
    public class DALTEDORBackgroundPlugin : BackgroundPlugin
    {
        public override Guid Id
        {
            get { return DALTEDORDefinition.DALTEDORBackgroundPlugin; }
        }

        public override string Name
        {
            get { return "DALTEDOR BackgroundPlugin"; }
        }

        public override void Init()
        {
            global.b_background_close = false;
        }

        public override void Close()
        {
            global.b_background_close = true;
        }
    }
}
