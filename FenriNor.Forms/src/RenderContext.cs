/*
 * Carries the state for one level of markup reading: the reader, the controller and its type, the
 * display, the property being filled, a location, a client size and extension values. A child
 * context is built from a parent plus a property name and instance, and shares the parent's
 * reader, controller and display one level deeper. Following Parent from any context leads back to
 * a root at depth 0. Location, ClientSize and Extensions start fresh in each context and are not
 * copied from the parent.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using System.Drawing;

namespace FenriNor.Forms
{
	/// <summary>
	/// Stores information about the rendering context.
	/// </summary>
	public class RenderContext
	{
		#region Fields
		protected RenderContext m_parent;
		protected object m_controller;
		protected Type m_controllerType;
		/// <summary>
		/// Public mutable fields, so layout code can move or size the context directly.
		/// </summary>
		public Point Location = Point.Empty;
		public Size ClientSize = Size.Empty;
		protected PropertyContext m_property;
		protected IDisplay m_display;
		protected XmlReader m_reader;
		protected int m_depth = 0;
		/// <summary>
		/// Created new for each context; the child constructor does not copy the parent's entries.
		/// </summary>
		protected Dictionary<string, string> m_extensions = new Dictionary<string, string>();
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new RenderContext
		/// </summary>
		/// <param name="reader">The XmlReader to use for parsing xml</param>
		/// <param name="controller">The current controller</param>
		/// <param name="display">The IDisplay to use for containership</param>
		public RenderContext(XmlReader reader, object controller, IDisplay display)
		{
			m_reader = reader;
			m_controller = controller;
			m_display = display;
			// The controller must be non-null, because its type is read here.
			m_controllerType = controller.GetType();
		}

		/// <summary>
		/// Creates a new RenderContext
		/// </summary>
		/// <param name="reader">The XmlReader to use for parsing xml</param>
		/// <param name="controller">The current controller</param>
		/// <param name="display">The IDisplayt to use for containership</param>
		/// <param name="property">Name and instance of the property to follow this RenderContext</param>
		public RenderContext(XmlReader reader, object controller, IDisplay display, PropertyContext property)
			: this(reader, controller, display)
		{
			m_property = property;
		}

		/// <summary>
		/// Creates a new RenderContext
		/// </summary>
		/// <param name="reader">The XmlReader to use for parsing xml</param>
		/// <param name="controller">The current controller</param>
		/// <param name="display">The IDisplayt to use for containership</param>
		/// <param name="property">Name and instance of the property to follow this RenderContext</param>
		/// <param name="location">Location of the context</param>
		public RenderContext(XmlReader reader, object controller, IDisplay display, PropertyContext property, Point location)
			: this(reader, controller, display, property)
		{
			Location = location;
		}

		/// <summary>
		/// Creates a new RenderContext.
		/// </summary>
		/// <param name="context">RenderContext to base this new RenderContext off of</param>
		/// <param name="property">Name of the current property being parsed</param>
		/// <param name="instance">Instance of the object that property is on</param>
		public RenderContext(RenderContext context, string property, object instance)
			: this(context.m_reader, context.m_controller, context.m_display, new PropertyContext(property, instance))
		{
			// Depth builds on the parent's, so a root, child and grandchild have depths 0, 1 and
			// 2. Only this constructor sets a parent; the others leave Parent null and depth 0.
			m_parent = context;
			m_depth = context.Depth + 1;
		}

		/// <summary>
		/// Creates a new RenderContext
		/// </summary>
		/// <param name="reader">The XmlReader to use for parsing xml</param>
		/// <param name="controller">The current controller</param>
		/// <param name="display">The IDisplayt to use for containership</param>
		/// <param name="property">Name of the current property being parsed</param>
		/// <param name="instance">Instance of the object that property is on</param>
		public RenderContext(XmlReader reader, object controller, IDisplay display, string property, object instance)
			: this(reader, controller, display, new PropertyContext(property, instance))
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// The current property context.  This could be a new
		/// control or a property value.s
		/// </summary>
		public PropertyContext Property
		{
			get
			{
				return m_property;
			}
			// Settable, so the same context can move on to another property or control.
			set
			{
				m_property = value;
			}
		}

		/// <summary>
		/// Controller that helped create this context.
		/// </summary>
		public object Controller
		{
			get
			{
				return m_controller;
			}
		}

		/// <summary>
		/// Type of the controller.
		/// </summary>
		public Type ControllerType
		{
			get
			{
				return m_controllerType;
			}
		}

		/// <summary>
		/// Display object passed to context.
		/// </summary>
		public IDisplay Display
		{
			get
			{
				return m_display;
			}
		}

		/// <summary>
		/// Depth of context below the first context
		/// in the renderer chain.
		/// </summary>
		public int Depth
		{
			get
			{
				return m_depth;
			}
		}

		/// <summary>
		/// Parent context or null if this context
		/// is the first control in the renderer
		/// chain.
		/// </summary>
		public RenderContext Parent
		{
			get
			{
				return m_parent;
			}
		}

		/// <summary>
		/// Gets the extenstion elements applied to the current context.
		/// </summary>
		public Dictionary<string, string> Extensions
		{
			get
			{
				return m_extensions;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns the xml namespace for the given prefix.
		/// </summary>
		/// <param name="prefix">The registered prefix for the
		/// xml namespace.</param>
		/// <returns>The xml namespace for theprefix.</returns>
		public string LookupNamespace(string prefix)
		{
			// Resolves against the reader's current position, so the same prefix can resolve
			// differently as reading passes through elements with other declarations.
			return m_reader.LookupNamespace(prefix);
		}
		#endregion
	}
}
