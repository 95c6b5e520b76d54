using GlobalBasics.Invoice;
using System;
using System.Drawing.Printing;
using HelperBasics;

namespace GlobalBasics.Invoice
{
    /// <summary>
    /// Enum die de uitlijning van een regel aangeeft.
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        /// Values are explicit, so reordering the members keeps each number unchanged.
        /// </summary>
        LEFT = 0,
        CENTER = 1,
        RIGHT = 2,                
    }
}
