/*
 * Clamps the control's Value into Minimum..Maximum when focus leaves, then runs the base
 * focus-loss handling.
 */
using System;
using System.Windows.Forms;


namespace mimeRia
{
  public class CheckedUpDown : NumericUpDown
  {
    protected override void OnLostFocus( EventArgs e )
    {
      if ( Value > Maximum )
      {
        Value = Maximum;
      }

      if ( Value < Minimum )
      {
        Value = Minimum;
      }

      base.OnLostFocus( e );
    }
  }
}
