/*
 * Extends the standard date picker so it can be empty, using DateTime.MinValue as the empty value.
 * While the picker is empty, the base control shows a custom format that renders nothing. The
 * format the user chose is kept in m_userFormat and m_userCustomFormat and put back when a real
 * date is set or picked from the calendar. The two combined date-and-time formats have no base
 * equivalent, so they are always applied as custom patterns built from the current UI culture. A
 * NativeWindow subclass hooked to the control's handle paints the background with this control's
 * own BackColor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using FenriNor.Interop;

namespace FenriNor.Forms
{
	public class NullableDateTimePicker : System.Windows.Forms.DateTimePicker, ISupportInitialize
	{
		#region Constants
		/// <summary>
		/// Lowest selectable date; MinValue itself stays free to mean empty.
		/// </summary>
		private static readonly DateTime AbsoluteMinDate	= new DateTime(1900, 1, 1);
        /// <summary>
        /// A quoted empty literal, so the control shows blank text.
        /// </summary>
        private const string NULL_FORMAT = "''";
		#endregion

		#region Private Variables
		private bool m_isNull;
		private string m_userCustomFormat;
		private NullableDateTimePickerFormat m_userFormat = NullableDateTimePickerFormat.LongDate;
		private Color m_backColor = SystemColors.Window;
		private readonly MessageHandler m_messageHandler;
		#endregion

		public NullableDateTimePicker()
		{
			this.MinDate = AbsoluteMinDate;

			// In design mode no handler exists, and AssignHandle and ReleaseHandle are guarded by
			// the same check.
			if (!DesignMode)
				m_messageHandler = new MessageHandler(this);

			// Every new picker starts empty and raises ValueChanged from its constructor.
			this.Value = DateTime.MinValue;
		}

		#region Public Properties
		public override Color BackColor
		{
			get { return m_backColor; }
			set
			{
                // Stored here rather than on the base control; the message handler reads it when
                // erasing.
                m_backColor = value;
						
				// This is a workaround to control and erase background (time picker on first run sets back color from base control, so forcing erase background)
				Invalidate();
			}
		}

		public string CustomFormat
		{
			get { return m_userCustomFormat; }
			set
			{
				m_userCustomFormat = value;
				// While the picker is empty or uses a combined format, base.CustomFormat holds the
				// blank or built pattern, so the new value is only stored for later.
				if (!m_isNull && m_userFormat != NullableDateTimePickerFormat.LongDateTime && m_userFormat != NullableDateTimePickerFormat.ShortDateTime)
				{
					base.CustomFormat = value;
				}
			}
		}

		public NullableDateTimePickerFormat Format
		{
			get { return m_userFormat; }
			set
			{
				m_userFormat = value;
				// While the picker is empty, only the choice is stored; it is applied when a value
				// arrives.
				if (!m_isNull)
				{
					if (value == NullableDateTimePickerFormat.LongDateTime || value == NullableDateTimePickerFormat.ShortDateTime)
					{
						base.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
						base.CustomFormat = this.GetFormatString();
					}
					else
					{
						// Other formats are cast by number, so they must share numeric values with
						// DateTimePickerFormat.
						base.Format = (System.Windows.Forms.DateTimePickerFormat)Format;
						base.CustomFormat = m_userCustomFormat;
					}
				}
			}
		}

		public new DateTime MinDate
		{
			get { return base.MinDate; }
			set
			{
				if (value < NullableDateTimePicker.AbsoluteMinDate)
				{
					throw new ArgumentException("Value cannot be less than 1/1/1900 00:00:00");
				}

				base.MinDate = value;
			}
		}

		public new DateTime Value
		{
			// Reports MinValue while empty, even though the base control still holds its last real
			// date.
			get { return (m_isNull ? DateTime.MinValue : base.Value); }
			set
			{
				if (value == DateTime.MinValue)
				{
					// Becoming empty swaps in the blank format but leaves base.Value untouched.
					m_isNull = true;
					base.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
					base.CustomFormat = NullableDateTimePicker.NULL_FORMAT;
				}
				else
				{
					// Combined formats are reapplied on every set; other formats are restored only
					// when leaving the empty state.
					if (m_userFormat == NullableDateTimePickerFormat.LongDateTime || m_userFormat == NullableDateTimePickerFormat.ShortDateTime)
					{
						base.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
						base.CustomFormat = this.GetFormatString();
					}
					else if (m_isNull)
					{
						base.Format = (System.Windows.Forms.DateTimePickerFormat)m_userFormat;
						base.CustomFormat = m_userCustomFormat;
					}

					m_isNull = false;
					if (base.Value != value)
					{
						// The base setter raises ValueChanged itself when the date changes.
						base.Value = value;
						return;
					}
				}

				// Raised on every set, including empty and unchanged values.
				this.OnValueChanged(EventArgs.Empty);
			}
		}

		public override string Text
		{
			// Null while empty; otherwise the date formatted with the pattern from
			// GetFormatString.
			get { return (!m_isNull ? base.Value.ToString(this.GetFormatString()) : null); }
			set
			{
				// Null or empty text clears the value. Other text is parsed with the current UI
				// culture and throws FormatException if it cannot be read.
				this.Value = !string.IsNullOrEmpty(value) ? DateTime.Parse(value, CultureInfo.CurrentUICulture) : DateTime.MinValue;
                this.OnTextChanged(EventArgs.Empty);
			}
		}
		#endregion

		#region ISupportInitialize Members
		private bool m_isInitializing = true;

		void ISupportInitialize.BeginInit()
		{
			m_isInitializing = true;
		}

		void ISupportInitialize.EndInit()
		{
			m_isInitializing = false;
		}
		#endregion

		#region EventHandling
		protected override void OnCloseUp(EventArgs e)
		{
			// Runs only when no mouse button is held; closing the calendar then counts as picking
			// a date and leaves the empty state.
			if (Control.MouseButtons == MouseButtons.None)
			{
				if (m_userFormat == NullableDateTimePickerFormat.LongDateTime || m_userFormat == NullableDateTimePickerFormat.ShortDateTime)
				{
					base.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
					base.CustomFormat = this.GetFormatString();
				}
				else if (m_isNull)
				{
					base.Format = (System.Windows.Forms.DateTimePickerFormat)m_userFormat;
					base.CustomFormat = m_userCustomFormat;
				}

				m_isNull = false;
			}

			base.OnCloseUp(e);
		}
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);

			if (e.KeyCode == Keys.Delete)
			{
				// Delete clears the value after the base control has handled the key.
				this.Value = DateTime.MinValue;
			}
		}
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			if(!DesignMode && this.Parent != null && m_messageHandler.Handle == IntPtr.Zero)
				m_messageHandler.AssignHandle(this.Handle);
		}
		protected override void Dispose(bool disposing)
		{
			// Unhooks the handler before the base control destroys its window.
			if (!DesignMode)
				m_messageHandler.ReleaseHandle();

			base.Dispose(disposing);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Patterns come from the current UI culture; in en-US, ShortDateTime gives "M/d/yyyy h:mm
		/// tt". Custom returns the user's format, which may be null, and an unknown format gives
		/// null.
		/// </summary>
		private string GetFormatString()
		{
			DateTimeFormatInfo formatInfo = CultureInfo.CurrentUICulture.DateTimeFormat;

			switch (this.m_userFormat)
			{
				case NullableDateTimePickerFormat.LongDate:
					return formatInfo.LongDatePattern;

				case NullableDateTimePickerFormat.ShortDate:
					return formatInfo.ShortDatePattern;

				case NullableDateTimePickerFormat.Time:
					return formatInfo.LongTimePattern;

				case NullableDateTimePickerFormat.Custom:
					return this.m_userCustomFormat;

				case NullableDateTimePickerFormat.LongDateTime:
					return ((formatInfo.LongDatePattern + " ") + formatInfo.LongTimePattern);

				case NullableDateTimePickerFormat.ShortDateTime:
					return ((formatInfo.ShortDatePattern + " ") + formatInfo.ShortTimePattern);
			}
			return null;
		}
		#endregion

		#region NullableDateTimePicker.MessageHandler
		/// <summary>
		/// Sees the picker's messages before the control does. The erase-background message is
		/// answered by filling the device context in WParam with the owner's BackColor and is not
		/// passed on; all other messages go through unchanged.
		/// </summary>
		protected class MessageHandler : NativeWindow
		{
			private readonly NullableDateTimePicker m_owner;

			public MessageHandler(NullableDateTimePicker owner)
			{
				m_owner = owner;
			}

			protected override void WndProc(ref Message m)
			{
				switch ((WindowMessage)m.Msg)
				{
					case WindowMessage.EraseBackground:
						using (Graphics graphics = Graphics.FromHdc(m.WParam))
						{
							graphics.Clear(m_owner.BackColor);
						}
						return;
				}

				base.WndProc(ref m);
			}
		}
		#endregion
	}
}
