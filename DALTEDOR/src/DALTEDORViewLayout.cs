/*
 * Describes a four-tile layout over a 999 by 999 area: a tile 999 wide and 666 high across the
 * top, then three 333-unit squares beneath it at x 0, 333 and 666.
 */
using System;
using System.Drawing;
using VideoOS.Platform.Client;

namespace DALTEDOR
{
    /// <summary>
    /// One large tile on top and three small tiles below it.
    /// </summary>
    public class DALTEDORViewLayout : ViewLayout
    {
        public override Guid Id
        {
            get { return DALTEDORDefinition.DALTEDORViewLayoutId; }
        }

        public override string DisplayName
        {
            get { return "DALTEDOR"; }
        }

        public override Rectangle[] Rectangles
        {
            get
            {
                return new Rectangle[] {
                    new Rectangle(0, 0, 999, 666),
                    new Rectangle(0, 666, 333, 333),
                    new Rectangle(333, 666, 333, 333),
                    new Rectangle(666, 666, 333, 333) };
            }
        }
    }
}
