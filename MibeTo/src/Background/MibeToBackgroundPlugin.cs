using System;
using VideoOS.Platform.Background;

namespace MibeTo.Background
{
    /// <summary>
    /// Runs while the client runs. Its Close tells the log writers to stop.
    /// </summary>
    public class MibeToBackgroundPlugin : BackgroundPlugin
    {
        public override Guid Id
        {
            get { return MibeToDefinition.MibeToBackgroundPlugin; }
        }

        public override string Name
        {
            get { return "MibeTo BackgroundPlugin"; }
        }

        public override void Init()
        {
        }

        public override void Close()
        {
            Global.global.b_background_close = true;
        }
    }
}
