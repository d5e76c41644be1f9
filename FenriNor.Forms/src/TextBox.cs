/*
 * Windows Forms text box whose Text setter passes new values through StringHelper.ToSafeString
 * unless AllowUnsafeCharacters is set, and which swallows two specific character codes on key
 * press.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace FenriNor.Forms
{
  /// <summary>
  /// Text box with support for setting properties by name using <see cref="FenriNor.Forms.Renderer"/>.
  /// </summary>
  public class TextBox : System.Windows.Forms.TextBox, ISupportInitialize
  {
    /// <summary>
    /// Gets or sets the text associated with this control.
    /// </summary>
    /// <returns>The text data associated with the control.</returns>
    public override String Text
    {
      get
      {
        return base.Text;
      }
      set
      {
        // Filtering happens only when Text is assigned, so AllowUnsafeCharacters must be set
        // before Text to take effect. Changing it later does not refilter the current text, and
        // text typed by the user does not pass through this setter.
        base.Text = AllowUnsafeCharacters ? value : FenriNor.StringHelper.ToSafeString(value);
      }
    }

    public bool AllowUnsafeCharacters
    {
      get
      {
        return m_allowUnsafeCharacters;
      }
      set
      {
        m_allowUnsafeCharacters = value;
      }
    }
    private bool m_allowUnsafeCharacters = false;

    #region Designer Support

    private bool m_isInitializing = true;
    void ISupportInitialize.BeginInit()
    {
      m_isInitializing = true;
    }

    void ISupportInitialize.EndInit()
    {
      m_isInitializing = false;
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.TextBox"></see> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      // components is only created by InitializeComponent, so it may be null here.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    //<summary>
    //Required method for Designer support - do not modify
    //the contents of this method with the code editor.
    //</summary>
    private System.ComponentModel.IContainer components;

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }
    #endregion

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      // Key presses with these two character codes are marked handled and never reach base
      // processing; all others go through unchanged.
      if (e.KeyChar == 0xFFFE || e.KeyChar == 0xFFFF)
      {
        e.Handled = true;
      }
      else
      {
        base.OnKeyPress(e);
      }
    }
  }
}
