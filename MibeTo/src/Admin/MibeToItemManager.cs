using System;
using VideoOS.Platform.Admin;

namespace MibeTo.Admin
{
    /// <summary>
    /// Item manager of the MibeTo tree node; the node holds no items of its own.
    /// </summary>
    public class MibeToItemManager : ItemManager
    {
        private Guid _kind;

        public MibeToItemManager(Guid kind)
        {
            _kind = kind;
        }
    }
}
