/*
 * Holds a time range as two independently settable DateTime bounds, with no ordering check.
 */
using System;

namespace CaldeDor.Date
{
    public class Period
    {
        public DateTime From { get; set; }

        public DateTime To { get; set; }
    }
}
