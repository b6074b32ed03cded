/*
 * TextBox that filters typed characters by mode. The space key is swallowed in the key handler.
 * Typed text is rejected if it contains anything other than signs and digits, plus a dot in Float
 * mode. Each input is checked on its own, not the resulting text, so sequences such as "1-2" still
 * get through.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace BGR
{
  public class NumericTextBox : TextBox
  {
    public enum Modes
    {
      Integer,
      Float
    };

    /// <summary>
    /// Gets or sets the mode enum of the TextBox.
    /// </summary>
    [System.ComponentModel.Description("Gets or sets the mode enum of the TextBox."),
    System.ComponentModel.Category("Layout")]
    public Modes Mode
    {
      get;
      set;
    }
    //------------------------------------------------------
    public NumericTextBox()
      : base()
    {
      // Integer is the default until Mode is set, for example from XAML.
      this.Mode = Modes.Integer;
    } // Constructor
    //-------------------------------------------------------------------------
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.Space)
      {
        e.Handled = true;
        return;
      }

      base.OnPreviewKeyDown(e);
    }
    //------------------------------------------------------------------------
    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
      // The pattern matches any character outside the allowed set. One match marks the whole input
      // as handled, so none of it is inserted.
      string sRegex = @"[^\+\-0-9]+";
      if (this.Mode == Modes.Float)
        sRegex = @"[^\+\-0-9\.]+";

      e.Handled = new Regex(sRegex).IsMatch(e.Text);
      if (!e.Handled)
        base.OnPreviewTextInput(e);
    }
  }
}
