/*
 * Combines two nullable pickers into one date-and-time control: the left picker shows the date,
 * and the right one, with up-down arrows, shows the time. Both pickers always hold the same
 * DateTime. A change in either picker is copied into the other and raised once as this control's
 * ValueChanged, with m_updating stopping the copy from echoing back. DisplayStyle hides either
 * half, and in DateTime style OnResize lays the halves out side by side or stacked, depending on
 * width.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FenriNor.Application;

namespace FenriNor.Forms
{
	public class DateTimePicker : System.Windows.Forms.UserControl
	{
		#region DateTimePicker enums
		/// <summary>
		/// These are flag values; DateTime sets both bits, so each half is shown whenever its bit
		/// is present.
		/// </summary>
		public enum DisplayStyles
		{
			Date	 = 0x01,
			Time	 = 0x02,
			DateTime = Date | Time
		}
		#endregion

		#region Private members
		private DisplayStyles m_displayStyle = DisplayStyles.DateTime;
		private System.ComponentModel.IContainer components;
		private NullableDateTimePicker dtpDate;
		private NullableDateTimePicker dtpTime;
		private bool m_updating;
		#endregion

		#region Designer-controlled Initialization
		private void InitializeComponent()
		{
			this.dtpDate = new NullableDateTimePicker();
			this.dtpTime = new NullableDateTimePicker();
			this.SuspendLayout();
			// 
			// dtpDate
			// 
			this.dtpDate.Dock = DockStyle.Fill;
			this.dtpDate.Format = NullableDateTimePickerFormat.ShortDate;
			this.dtpDate.Location = new System.Drawing.Point(0, 0);
			this.dtpDate.Name = "dtpDate";
			this.dtpDate.Size = new System.Drawing.Size(88, 22);
			this.dtpDate.TabIndex = 0;
			this.dtpDate.ValueChanged += new EventHandler(this.dtpDate_ValueChanged);
			// 
			// dtpTime
			// 
			this.dtpTime.Dock = DockStyle.Right;
			this.dtpTime.Format = NullableDateTimePickerFormat.Time;
			this.dtpTime.Location = new System.Drawing.Point(88, 0);
			this.dtpTime.Name = "dtpTime";
			this.dtpTime.ShowUpDown = true;
			this.dtpTime.Size = new System.Drawing.Size(102, 22);
			this.dtpTime.TabIndex = 1;
			this.dtpTime.ValueChanged += new EventHandler(this.dtpTime_ValueChanged);
			// 
			// DateTimePicker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.dtpDate);
			this.Controls.Add(this.dtpTime);
			this.Name = "DateTimePicker";
			this.Size = new System.Drawing.Size(190, 22);
			this.ResumeLayout(false);

		}

		#endregion

		#region Constructor/destructor
		public DateTimePicker()
		{
			InitializeComponent();
		}
		#endregion

		#region Public properties
		public DisplayStyles DisplayStyle
		{
			get { return m_displayStyle; }
			set
			{
				m_displayStyle = value;
				this.dtpDate.Visible = (m_displayStyle & DisplayStyles.Date) > 0;
				this.dtpTime.Visible = (m_displayStyle & DisplayStyles.Time) > 0;
			}
		}

		public DateTime MinDate
		{
			get { return dtpDate.MinDate; }
			set 
			{
				// Both halves get the same limits because they carry the same full DateTime.
				dtpDate.MinDate =
				dtpTime.MinDate = value; 
			}
		}

		public DateTime MaxDate
		{
			get { return dtpDate.MaxDate; }
			set 
			{
				dtpDate.MaxDate =
				dtpTime.MaxDate = value; 
			}
		}
		
		public DateTime Value
		{
			// Reading the date half is enough, since every set and every change keeps both halves
			// equal.
			get { return dtpDate.Value; }
			set 
			{ 
				dtpDate.Value = value;
				dtpTime.Value = value; 
			}
		}

		public override Font Font
		{
			get 
			{ 
				return base.Font; 
			}
			set 
			{
				base.Font = value;
				dtpDate.Font = value;
				dtpTime.Font = value; 
			}
		}

		public Font CalendarFont
		{
			get { return dtpDate.CalendarFont; }
			set { dtpDate.CalendarFont = value; }
		}

		public override Color BackColor
		{
			get { return base.BackColor; }
			set 
			{ 
				base.BackColor = value;
				dtpDate.BackColor = value;
				dtpTime.BackColor = value;
			}
		}

		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set 
			{ 
				base.ForeColor = value;
				dtpDate.ForeColor = value;
				dtpTime.ForeColor = value;
			}
		}
		#endregion

		#region Event handling
		protected override void OnResize(EventArgs e)
		{
			if (m_displayStyle == DisplayStyles.DateTime)
			{
				this.SuspendLayout();
				this.dtpDate.SuspendLayout();
				this.dtpTime.SuspendLayout();

				// Row height follows the font: a 9-point font gives 18 pixels.
				int height = (int)(this.Font.Size * 2F);

				// Below 200 pixels the halves stack. BringToFront makes the time picker dock last,
				// so it sits under the date picker.
				if (this.Width < 200)
				{
					dtpDate.Dock = DockStyle.Top;
					dtpDate.Height = height;
					dtpTime.Dock = DockStyle.Top;
					dtpTime.Height = height;
					dtpTime.BringToFront();
				}
				else
				{
					dtpDate.Anchor = AnchorStyles.Top | AnchorStyles.Left;										// date snuggles to the top-left
					// The wide layout splits the width evenly: at 300 pixels the date takes 0 to
					// 150 and the time takes 150 to 300.
					dtpDate.Bounds = new Rectangle(0, 0, (int)(this.Width * 0.5), height);

					dtpTime.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;				// time snuggles to the top-right
					dtpTime.Bounds = new Rectangle(dtpDate.Right, 0, this.Width - dtpDate.Right, height);
				}

				this.dtpDate.ResumeLayout();
				this.dtpTime.ResumeLayout();
				this.ResumeLayout();
			}

			base.OnResize(e);
		}

		/// <summary>
		/// Text is the time half's text. Setting it updates that picker's value, which
		/// dtpTime_ValueChanged then copies to the date half.
		/// </summary>
		public override string Text
		{
			get
			{
				return dtpTime.Text;
			}
			set
			{
				dtpTime.Text = value;
			}
		}

		public event EventHandler ValueChanged;
		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}

		private void dtpDate_ValueChanged(object sender, EventArgs e)
		{
			if (!m_updating)
			{
				// Set before copying because assigning the other picker's Value raises its
				// ValueChanged, which would otherwise copy back and raise this event twice.
				m_updating = true;
				dtpTime.Value = dtpDate.Value;
				OnValueChanged(e);
				m_updating = false;
			}
		}

		private void dtpTime_ValueChanged(object sender, EventArgs e)
		{
			if (!m_updating)
			{
				m_updating = true;
				dtpDate.Value = dtpTime.Value;
				OnValueChanged(e);
				m_updating = false;
			}
		}

		private bool disposed = false;
		/// <summary>
		/// The disposed flag turns later calls into no-ops, and child pickers that are already
		/// disposed are skipped.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Following Dispose Pattern for virtuals & prevent dispose flow from re-entering code.
			if (!disposed)
			{
				if (disposing)
				{
					// do some checks and release resources on controls (on dtpDate which have timer/native window send message parenting issue.)
					// sending message on disposed window leads to OutofmemoryException
					foreach (Control control in this.Controls)
					{
						if (!control.IsDisposed)
							control.Dispose();
					}
				}
				if (disposing && (components != null))
				{
					components.Dispose();
				}
				base.Dispose(disposing);
			}
			disposed = true;
		}
		#endregion
	}
}
