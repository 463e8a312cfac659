using System;
using VideoOS.Platform.Admin;

namespace DALTEDOR.Admin
{
    /// <summary>
    /// Item manager of the DALTEDOR tree node; the node holds no items of its own.
    /// </summary>
    public class DALTEDORItemManager : ItemManager
    {
        private Guid _kind;

        public DALTEDORItemManager(Guid kind)
        {
            _kind = kind;
        }
    }
}
