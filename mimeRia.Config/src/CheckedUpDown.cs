/*
 * A NumericUpDown that clamps Value into the Minimum to Maximum range whenever the control loses
 * focus.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using velnotec.mimeRia.mimeRia232;

namespace mimeRia
{
    public class CheckedUpDown : NumericUpDown
    {
        protected override void OnLostFocus(EventArgs e)
        {
            if (Value > Maximum)
            {
                Value = Maximum;
            }
            if (Value < Minimum)
            {
                Value = Minimum;
            }
            // Clamping runs first so that LostFocus handlers see the corrected Value.
            base.OnLostFocus(e);
        }
    }
}
