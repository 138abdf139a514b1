// Stand-in for Syncfusion's ValueEventArgs: the new value of an SfRating's ValueChanged.
using System;

namespace Syncfusion.SfRating.XForms
{
    public class ValueEventArgs : EventArgs
    {
        internal ValueEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }
}
