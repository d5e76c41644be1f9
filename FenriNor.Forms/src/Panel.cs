/*
 * A panel that can resize itself to fit its children. A custom control collection hooks each added
 * child's Resize event to Child_Resize and unhooks it on removal. Child_Resize and OnParentChanged
 * call AutoResize, which measures the children's bounding box, sets ClientSize according to
 * AutoStretchMode, and may stretch the children. After a change, the parent panel's layout is
 * suspended and resumed, and a parent sitting directly on a Display gets scrolling switched on.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;


namespace FenriNor.Forms
{
	public class Panel : System.Windows.Forms.Panel, ISupportInitialize
	{
		#region Properties

		/// <summary>
		/// Installed through CreateControlsInstance, so every Add and Remove on this panel attaches
		/// or detaches the resize handler.
		/// </summary>
		private class PanelControlCollection : Control.ControlCollection
		{
			private readonly Panel m_owner;


			//--------------------------------------------------------------------

			public PanelControlCollection (Panel owner) : base(owner)
			{
				m_owner = owner;
			}

			//--------------------------------------------------------------------

			public override void Add (Control value)
			{
				base.Add (value);

				if (value is BindableListView)
				{
					value.Resize += this.m_owner.Child_Resize;
				}
				else
				{
					value.Resize += this.m_owner.Child_Resize;
				}
			}

			//--------------------------------------------------------------------

			public override void Remove(Control value)
			{
				base.Remove (value);

				if (value is BindableListView)
				{
					value.Resize -= this.m_owner.Child_Resize;
				}
				else
				{
					value.Resize -= this.m_owner.Child_Resize;
				}
			}
		}
		#endregion

		#region Fields

		private bool m_autoStretch = false;
		private AutoStretchMode m_autoStretchMode = AutoStretchMode.Auto;
		private bool m_isResizing;

		private bool m_isInitializing = true;
		private int  m_beginInitCounter;
		private int  m_endInitCounter;

		#endregion

		#region Properties

		public bool AutoStretch
		{
			get { return m_autoStretch; }
			set { m_autoStretch = value; }
		}

		//--------------------------------------------------------------------

		public AutoStretchMode AutoStretchMode
		{
			get { return m_autoStretchMode; }
			set { m_autoStretchMode = value; }
		}
		#endregion

		#region Events

		public void Child_Resize(object sender, EventArgs e)
		{
			// m_isResizing is set while AutoResize moves children, so the Resize events those
			// moves raise are ignored instead of recursing.
			if (!m_isResizing)
			{
				AutoResize();

				// GetMaxBottom adds the smallest child Top to the largest Bottom, repeating the
				// top margin below the lowest child. Children at Top 8 and Bottom 100 give 108. A
				// second AutoResize runs only when Height differs from this value.
				int maxBottom = GetMaxBottom();

				if (Controls.Count > 0 && Height != maxBottom)
				{
					AutoResize();

					System.Windows.Forms.Panel parentPanel = Parent as System.Windows.Forms.Panel;

					if (TopLevelControl != null && parentPanel != null)
					{
						parentPanel.SuspendLayout();
						parentPanel.ResumeLayout(false);

						// AutoScroll is only switched on here, never off, and only for a parent
						// panel hosted directly on a Display.
						if (parentPanel.Parent is FenriNor.Forms.Display && !parentPanel.AutoScroll)
						{
							parentPanel.AutoScroll = true;
						}
					}
				}
			}
		}

		//--------------------------------------------------------------------

		private void AutoResize()
		{
			// Does nothing unless AutoStretch is true and the mode is not None.
			if (!m_isResizing && m_autoStretch && m_autoStretchMode != AutoStretchMode.None && Controls.Count > 0)
			{
				m_isResizing = true;

				Size childMaxs = Size.Empty;
				Size childMins = new Size(int.MaxValue, int.MaxValue);
				int width;
				int height;
				
				foreach (Control child in Controls)
				{
					if (child.Left < childMins.Width) {childMins.Width = child.Left;}
					if (child.Top  < childMins.Height) {childMins.Height = child.Top;}
					if (child.Bottom > childMaxs.Height) {childMaxs.Height = child.Bottom;}
					if (child.Right > childMaxs.Width) {childMaxs.Width = child.Right;}
				}

				SuspendLayout();

				// An axis without its Auto flag keeps its size: the extent becomes ClientSize
				// minus the margin, so adding the margin back restores it (width 200 with the
				// leftmost child at 10 gives 190, then 200). With the flag, the extent is the
				// rightmost Right, so Right 150 and Left 10 give a width of 160.
				if ((m_autoStretchMode & AutoStretchMode.AutoWidth) == 0)
				{
					childMaxs.Width = ClientSize.Width - childMins.Width;
				}
				if ((m_autoStretchMode & AutoStretchMode.AutoHeight) == 0)
				{
					childMaxs.Height = ClientSize.Height - childMins.Height;
				}

				ClientSize = new Size(childMaxs.Width + childMins.Width, childMaxs.Height + childMins.Height);

				bool widthFlag = (((m_autoStretchMode & AutoStretchMode.WidthSlave) > 0));
				bool heightFlag = (((m_autoStretchMode & AutoStretchMode.HeightSlave) > 0));

				// Children are stretched only when exactly one of WidthSlave and HeightSlave is
				// set. With both flags or neither, no child is resized.
				if (widthFlag ^ heightFlag)
				{
					if (widthFlag)
					{
						foreach (Control child in Controls)
						{
							if (child.Right != childMaxs.Width)
							{
								// With extent 150, margin 10 and Left 30, the child gets width 130
								// and Right 160.
								width = (childMaxs.Width - child.Left) + childMins.Width;
								child.Width = width;
							}
						}
					}
					else
					{
						foreach (Control child in Controls)
						{
							if (child.Bottom != childMaxs.Height)
							{
								height = (childMaxs.Height - child.Top) + childMins.Height;
								child.Height = height;
							}
						}
					}
				}

				ResumeLayout();

				m_isResizing = false;
			}
		}
		//--------------------------------------------------------------------

		private int GetMaxBottom()
		{
			int maxBottom = 0;
			int minTop = int.MaxValue;

			foreach (Control child in Controls)
			{
				if (child.Bottom > maxBottom) { maxBottom = child.Bottom; }

				if (child.Top < minTop) { minTop = child.Top; }
			}

			return maxBottom + minTop;
		}
		#endregion

		#region Methods		

		protected override Control.ControlCollection CreateControlsInstance()
		{
			return new PanelControlCollection (this);
		}
		
		//--------------------------------------------------------------------
		
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			AutoResize();
		}

		//--------------------------------------------------------------------

		void ISupportInitialize.BeginInit()
		{
			m_isInitializing = true;
			m_beginInitCounter++;
		}

		//--------------------------------------------------------------------

		void ISupportInitialize.EndInit()
		{
			m_isInitializing = false;
			m_endInitCounter++;
		}
		#endregion
	}
}
