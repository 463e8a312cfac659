/*
 * Describes a five-tile layout over a 999 by 999 area: a full-width strip 100 high, a 666 by 800
 * tile with two 333 by 400 tiles stacked at its right, and a strip 99 high from y 900.
 */
using System;
using System.Drawing;
using VideoOS.Platform.Client;

namespace MibeTo
{
    /// <summary>
    /// Header row, a large tile with two tiles beside it, and a footer row.
    /// </summary>
    public class MibeToViewLayout : ViewLayout
    {
        public override Guid Id
        {
            get { return MibeToDefinition.MibeToViewLayoutId; }
        }

        public override string DisplayName
        {
            get { return "MibeTo"; }
        }

        public override Rectangle[] Rectangles
        {
            get
            {
                return new Rectangle[] {
                    new Rectangle(0, 0, 999, 100),
                    new Rectangle(0, 100, 666, 800),
                    new Rectangle(666, 100, 333, 400),
                    new Rectangle(666, 500, 333, 400),
                    new Rectangle(0, 900, 999, 99) };
            }
        }
    }
}
