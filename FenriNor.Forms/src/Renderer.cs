/*
 * Parses an XPD document with a forward-only XmlReader and turns one named presentation in it into
 * a controller object and a tree of elements on an IDisplay. Render opens the source through
 * GetResourceReader and finds the requested element under the root. It then builds or accepts a
 * controller and hands that element's subtree to RenderElement, which recurses once for each
 * nested object element. Attributes and property elements become member assignments through
 * SetProperty, events are wired to controller handlers, and named objects are added to the
 * display's resources. All readers share one static name table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using FenriNor.Forms.Validation;

namespace FenriNor.Forms
{
  /// <summary>
  /// Xpd object for rendering to a <see cref="FenriNor.Forms.IDisplay"/>
  /// </summary>
  public class Renderer : IRenderer
  {
    private Dictionary<Type, IValueParser> m_TypesToParsersMap = new Dictionary<Type, IValueParser>();

    /// <summary>
    /// Optional hook run by CreateController after the controller's attributes are applied.
    /// Returning false discards the controller, so Render sets no ControllerCreated flag, and its
    /// out argument chooses whether the elements are rendered or skipped.
    /// </summary>
    public InitializeControllerDelegate InitializeController;

    public Renderer()
    {
      AddLayoutEnginesMostSpecificFirst();
    }

    /// <summary>
    /// RenderElement asks the engines in list order and stops at the first that takes the children,
    /// so this order decides precedence. DefaultLayoutEngine is tried only after every other engine
    /// has declined.
    /// </summary>
    private void AddLayoutEnginesMostSpecificFirst()
    {
      m_layoutEngines.Add(new ResourceLayoutEngine());
      m_layoutEngines.Add(new BindingLayoutEngine());
      m_layoutEngines.Add(new ControlLayoutEngine());
      m_layoutEngines.Add(new ContainerLayoutEngine());
      m_layoutEngines.Add(new CollectionLayoutEngine());
      m_layoutEngines.Add(new DefaultLayoutEngine());
    }

    protected internal const char XML_NAMESPACE_DELIMITER = ':';
    protected internal const char PROPERTY_DELIMITER = '.';
    protected const string SHORTHAND_ELEMENT_NAME = "_";
    protected const string SHORTHAND_ATTRIBUTE_NAME = "_";

    /// <summary>
    /// Static field initializers run before this body, so the shared name table already exists
    /// here. Adding the names atomizes them, so readers built on that table return these same
    /// string instances.
    /// </summary>
    static Renderer()
    {
      ROOT_ELEMENT_NAME = s_sharedNametableOfAllLoadedXpds.Add("bm:Presentation");
      XML_NAMESPACE_PREFIX = s_sharedNametableOfAllLoadedXpds.Add("xmlns");
      ALIAS_ATTRIBUTE_NAME = s_sharedNametableOfAllLoadedXpds.Add("bm:Name");
      NAME_ATTRIBUTE_NAME = s_sharedNametableOfAllLoadedXpds.Add("Name");
    }

    protected internal static readonly string XML_NAMESPACE_PREFIX;
    protected static readonly string ROOT_ELEMENT_NAME;
    protected static readonly string ALIAS_ATTRIBUTE_NAME;
    protected static readonly string NAME_ATTRIBUTE_NAME;

    /// <summary>
    /// Handed to every reader made by GetResourceReader, so element and attribute names from all
    /// loaded documents are atomized into one table for the life of the process.
    /// </summary>
    private static readonly XmlNameTable s_sharedNametableOfAllLoadedXpds = new NameTable();


    internal static XmlReader GetResourceReader(String resourceFilenameOrEmbeddedResource)
    {
      return GetResourceReader(resourceFilenameOrEmbeddedResource, false);
    }

    /// <summary>
    /// The first character picks the source. '@' reads a file under the application startup path,
    /// and Path.Combine returns the remainder unchanged if it is rooted. '#' reads an embedded
    /// resource named through TypeParser. Anything else is parsed as literal XML, but only when
    /// allowLiteral is set; otherwise it throws. Null or empty input throws ArgumentNullException.
    /// </summary>
    internal static XmlReader GetResourceReader(string resourceFilenameOrEmbeddedResourceOrLiteral, bool allowLiteral)
    {
      if (string.IsNullOrEmpty(resourceFilenameOrEmbeddedResourceOrLiteral)) throw new ArgumentNullException("resource");
      XmlReaderSettings settings = new XmlReaderSettings();
      settings.NameTable = s_sharedNametableOfAllLoadedXpds;
      // Dropping comments, processing instructions and whitespace keeps those nodes out of
      // RenderElement, where any text under a property element would be appended to its value.
      settings.IgnoreComments = true;
      settings.IgnoreProcessingInstructions = true;
      settings.IgnoreWhitespace = true;
      // CloseInput makes disposing the returned reader close the file or resource stream as well.
      settings.CloseInput = true;

      char delim = resourceFilenameOrEmbeddedResourceOrLiteral[0];

      if (delim == '@')
      {
        String absoluteFilenameOfResource = Path.Combine(Reflector.GetApplicationStartupPath(), resourceFilenameOrEmbeddedResourceOrLiteral.Substring(1));
        return XmlReader.Create(absoluteFilenameOfResource, settings);
      }
      else if (delim == '#')
      {
        string assemblyName;
        string resourceName = TypeParser.GetResourceName(resourceFilenameOrEmbeddedResourceOrLiteral, null, out assemblyName);
        return XmlReader.Create(Reflector.GetEmbeddedResource(resourceName, assemblyName), settings);
      }
      else if (allowLiteral)
      {
        return XmlReader.Create(new StringReader(resourceFilenameOrEmbeddedResourceOrLiteral), settings);
      }
      else
      {
        throw new InvalidOperationException("Literal values are not permitted.");
      }
    }

    /// <summary>
    /// Renders the xpd.
    /// </summary>
    /// <param name="xpdLocationOrLiteral">An absolute or relative filename;
    /// an embedded resource name in the form "[assembly]:resource";
    /// or a literal string of XML.</param>
    /// <param name="nameOfStateInXpdToRender">The name of state in XPD to render.</param>
    /// <param name="controllerParams">The controller params.</param>
    /// <param name="display">A <see cref="IDisplay"/> on which to render.</param>
    /// <returns></returns>
    public RenderResult Render(
        String xpdLocationOrLiteral,
        String nameOfStateInXpdToRender,
        object controllerParams,
        IDisplay display)
    {
      return Render(xpdLocationOrLiteral, nameOfStateInXpdToRender, controllerParams, display, null);
    }

    /// <summary>
    /// Renders the xpd.
    /// </summary>
    /// <param name="definition">An absolute or relative filename;
    /// an embedded resource name in the form "[assembly]:resource";
    /// or a literal string of XML.</param>
    /// <param name="name">The name of the xpd in the XPD to render.</param>
    /// <param name="data">The controller params.</param>
    /// <param name="display">A <see cref="IDisplay"/> on which to render.</param>
    public RenderResult Render(String definition, String name, Object data, IDisplay display, object controller)
    {
      // Starts with no flags set, and flags are OR'ed in as each stage succeeds. A document
      // without the named presentation, or one whose controller is refused, therefore returns
      // Failed unchanged.
      RenderResult result = RenderResult.Failed;

      using (XmlReader xpdReader = GetResourceReader(definition, true))
      {
        // Advance reader to root node.
        if (xpdReader.ReadToFollowing(ROOT_ELEMENT_NAME) && xpdReader.Depth == 0)
        {
          // Runs before any presentation is located, so a subclass can read the root element's
          // attributes while the reader is still on it.
          ParsePresentationAttributes(xpdReader);
        }
        else
        {
          // ReadToFollowing stops at the first element with this name anywhere in the document, so
          // reaching this line means none exists or the first one is nested below the root.
          throw new RenderException("Invalid XPD Document Format. 'Presentation' root node not found.");
        }

        bool presentationFound = false;

        // Only depth-1 children of the root are candidates, matched on their Name attribute with a
        // case-sensitive ordinal comparison. The loop ends after the first match, whatever its
        // outcome.
        while (xpdReader.Read() && presentationFound == false)
        {
          // Search for the X.pd that was requested
          if (xpdReader.NodeType == XmlNodeType.Element &&
              xpdReader.Depth == 1 &&
              xpdReader[Renderer.NAME_ATTRIBUTE_NAME] != null &&
              xpdReader[Renderer.NAME_ATTRIBUTE_NAME].Equals(name, StringComparison.Ordinal))
          {
            var renderElements = true;

            // A caller-supplied controller is used as is. CreateController is not run, so the
            // element's attributes are not applied to it and renderElements stays true.
            if (controller == null)
            {
              controller = CreateController(xpdReader, data, ref renderElements);
            }

            if (controller != null)
            {
              result |= RenderResult.ControllerCreated;

              if (renderElements)
              {
                // Resources are cleared first because AddToResources throws on an alias that is
                // already registered. Layout is suspended for the whole build and resumed in
                // finally, even if rendering throws.
                display.ClearAllResources();
                display.SuspendLayout();
                try
                {
                  // ReadSubtree gives RenderElement a reader whose depth 0 is the presentation
                  // element itself. The context is built from the outer reader while it is still
                  // on that element.
                  using (var elementReader = xpdReader.ReadSubtree())
                  {
                    RenderElement(elementReader, display, new RenderContext(xpdReader, controller, display));
                  }
                }
                finally
                {
                  display.ResumeLayout();
                }

                result |= RenderResult.Completed;
              }
              else
              {
                result |= RenderResult.Skipped;
              }
            }
            presentationFound = true;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Walks one element's subtree using depths relative to that subtree. Depth 0 is the object
    /// element, depth 1 its property elements (or, for lists and containers, child objects), and
    /// depth 2 the text or object value of a property. Each nested object is created and rendered
    /// by a recursive call on its own subtree. The top-level call, whose context has depth 0, skips
    /// attribute assignment and layout for the element it is given.
    /// </summary>
    protected void RenderElement(XmlReader xpdReader, object element, RenderContext context)
    {
      bool isTopLevel = context.Depth == 0;

      bool consumingChildElements = false;
      ILayoutEngine engine = null;

      var childContext = default(RenderContext);
      ISupportInitialize elementAsISupportInitialize = null;

      Object childElement = null;
      Type childType = null;

      Type elementType = null;
      String elementName = null;
      String propertyToSetName = null;
      bool expectingChildElement = false;
      // Collects every text node under the current property element; it is reset whenever a new
      // depth-1 element begins.
      StringBuilder stringValue = new StringBuilder();

      while (xpdReader.Read())
      {
        int depth = xpdReader.Depth;

        switch (depth)
        {
          case 0: // Looking for control/element node
            if (xpdReader.NodeType == XmlNodeType.Element)
            {
              elementName = xpdReader.Name; // For debugging purposes
              elementType = element.GetType();

              // BeginInit is called before any property is set, and EndInit only after all
              // children are rendered, so the two bracket the whole build of this element.
              elementAsISupportInitialize = element as ISupportInitialize;
              if (elementAsISupportInitialize != null) elementAsISupportInitialize.BeginInit();

              // Process element.. sort right now to begin rendering. 
              if (isTopLevel == false)
              {
                SetProperties(xpdReader, elementType, element, context);

                // Engines are tried in constructor order until one reports that it consumes the
                // children. The variable engine keeps that one for EndLayout at the end.
                for (var i = 0; i < m_layoutEngines.Count && consumingChildElements == false; i++)
                {
                  engine = m_layoutEngines[i];
                  engine.BeginLayout(element, context, out consumingChildElements);
                }
              }
            }
            break;
          case 1: // Looking for property node
            if (xpdReader.NodeType == XmlNodeType.Element)
            {
              expectingChildElement = false;
              stringValue.Length = 0;

              // A property element is a name with a dot after at least one character, e.g.
              // 'Label.Text'. Everything after the first dot, here 'Text', is the member to
              // assign.
              if (IsPropertyElement(xpdReader.LocalName))
              {
                propertyToSetName = xpdReader.LocalName.Substring(xpdReader.LocalName.IndexOf(PROPERTY_DELIMITER) + 1);
                childContext = new RenderContext(context, propertyToSetName, element);

                // Shorthand property assignment.
                if (xpdReader.IsEmptyElement && xpdReader[Renderer.SHORTHAND_ATTRIBUTE_NAME] != null)
                {
                  // Shorthand form: an empty Label.Text element carrying a '_' attribute takes its
                  // value from that attribute. An empty element produces no EndElement node, so
                  // the assignment below is not repeated for it.
                  SetProperty(elementType, element, propertyToSetName, xpdReader[Renderer.SHORTHAND_ATTRIBUTE_NAME], childContext);
                }
              }
              else
              {
                // Search for collection that can be bound to from the parent context
                if (element is IList || element is IContainer)
                {
                  // This element does not not map to a property on the parent and is a List or a Container, so have the child use the parent context.
                  childContext = context;

                  // Render the element itself as a child element.
                  expectingChildElement = true;

                  childElement = CreateChildElement(xpdReader, out childType);

                  using (XmlReader subTree = xpdReader.ReadSubtree())
                    RenderElement(subTree, childElement, childContext);
                }
                else
                {
                  // Elements without a dotted name are allowed only under an IList or IContainer;
                  // anywhere else they are an error.
                  throw new RenderException(String.Format("XPD property node expected for element '{0}'. Found '{1}' instead.", elementName, xpdReader.Name));
                }
              }
            }
            else if (xpdReader.NodeType == XmlNodeType.EndElement && expectingChildElement == false)
            {
              // At the end of a property element holding only text, the concatenated text is
              // assigned. When its content was an object element, no string assignment is made.
              SetProperty(elementType, element, propertyToSetName, stringValue.ToString(), childContext);
            }
            break;
          case 2: // Looking for and element value or a child element
            if (childContext != null)
            {
              if (xpdReader.NodeType == XmlNodeType.Element)
              {
                // Once an object element appears inside a property, later text nodes in that
                // property are no longer collected.
                expectingChildElement = true;

                childElement = CreateChildElement(xpdReader, out childType);

                // Render child element.
                using (XmlReader subTree = xpdReader.ReadSubtree())
                  RenderElement(subTree, childElement, childContext);
              }
              else if (expectingChildElement == false)
              {
                // Text values are appended in order, so a value split across several nodes is
                // joined before assignment.
                stringValue.Append(xpdReader.Value);
              }
            }
            break;
        }
      }

      // Cleanup
      if (consumingChildElements)
      {
        // EndLayout runs only when some engine took the children, and only on that same engine. An
        // element that no engine consumed gets neither EndLayout nor Initialize.
        engine.EndLayout(element, context);

        var elementAsInitializable = element as IInitializable;
        if (elementAsInitializable != null) elementAsInitializable.Initialize(context.Controller);
      }

      // Prefixed attributes are recorded per element in the context's Extensions, and list or
      // container children share their parent's context. Clearing here stops one element's values
      // reaching the next sibling.
      context.Extensions.Clear();
      if (elementAsISupportInitialize != null) elementAsISupportInitialize.EndInit();
    }

    /// <summary>
    /// Maps the element's namespace URI and local name to a type through Reflector and creates it
    /// with its default constructor. Unprefixed attributes become controller properties. Prefixed
    /// ones, except namespace declarations, become extensions in a context local to this method.
    /// </summary>
    protected object CreateController(XmlReader reader, object data, ref bool renderElements)
    {
      String qualifiedTypeName = Reflector.GetQualifiedTypeName(reader.NamespaceURI, reader.LocalName);
      Type typeOfController = Reflector.GetType(qualifiedTypeName);

      object controller = Activator.CreateInstance(typeOfController);

      var context = new RenderContext(reader, controller, null);
      String prefix;

      while (reader.MoveToNextAttribute())
      {
        prefix = reader.Prefix;

        if (prefix.Length == 0)
        {
          SetProperty(typeOfController, controller, reader.LocalName, reader.Value, context);
        }
        else if (prefix != XML_NAMESPACE_PREFIX)
        {
          context.Extensions[reader.Name] = reader.Value;
        }
      }
      // Returns the reader from the attributes to the element, which ReadSubtree in Render
      // requires.
      reader.MoveToElement();

      // Copied to a local before the null check so the call uses the delegate that was tested.
      var initializeController = InitializeController;
      if (initializeController != null && !initializeController(controller, data, out renderElements))
      {
        controller = null;
      }

      return controller;
    }

    /// <summary>
    /// Both failures, the type not resolving and it lacking a usable public default constructor,
    /// are wrapped in a RenderException that names the qualified type.
    /// </summary>
    protected object CreateChildElement(XmlReader reader, out Type type)
    {
      object childElement;
      String qualifiedTypeName = Reflector.GetQualifiedTypeName(reader.NamespaceURI, reader.LocalName);
      try
      {
        type = Reflector.GetType(qualifiedTypeName);
      }
      catch (Exception ex)
      {
        throw new RenderException(string.Format("Type '{0}' could not be loaded.", qualifiedTypeName), ex);
      }

      if (type == null) throw new RenderException(string.Format("Type '{0}' could not be loaded. You may need to include the correct Assembly Version and Public Token in the XPD file.", qualifiedTypeName));

      try
      {
        childElement = Activator.CreateInstance(type);
      }
      catch (Exception ex)
      {
        throw new RenderException(string.Format("Unable to create an instance of type '{0}'. The type must support a public default constructor.", qualifiedTypeName), ex);
      }
      return childElement;
    }

    /// <summary>
    /// Hook called with the reader on the root element before the requested presentation is
    /// searched for; StyledRenderer uses it to pick a stylesheet.
    /// </summary>
    protected virtual void ParsePresentationAttributes(XmlReader xpdReader)
    {
      // Default implementation does nothing.
    }

    /// <summary>
    /// Unprefixed attributes are assigned as members, and the Name attribute's value is kept as the
    /// resource alias. Prefixed attributes, except namespace declarations, go to
    /// context.Extensions, where AddToResources can find a bm:Name alias.
    /// </summary>
    protected virtual void SetProperties(XmlReader xpdReader, Type targetType, object target, RenderContext context)
    {
      String prefix;
      String alias = null;

      while (xpdReader.MoveToNextAttribute())
      {
        prefix = xpdReader.Prefix;
        if (prefix.Length == 0)
        {
          if (xpdReader.LocalName == Renderer.NAME_ATTRIBUTE_NAME)
          {
            alias = xpdReader.Value;
          }
          SetProperty(targetType, target, xpdReader.LocalName, xpdReader.Value, context);
        }
        else if (prefix != XML_NAMESPACE_PREFIX)
        {
          context.Extensions[xpdReader.Name] = xpdReader.Value;
        }
      }
      xpdReader.MoveToElement();

      AddToResources(alias, target, context);
    }


    /// <summary>
    /// A bm:Name extension, when present, takes precedence over the name passed in: Name 'a' with
    /// bm:Name 'b' registers the object as 'b'. Null or empty aliases register nothing, and a
    /// repeated alias raises RenderException.
    /// </summary>
    protected void AddToResources(string name, object instance, RenderContext context)
    {
      string alias = null;
      if (context.Extensions != null && context.Extensions.TryGetValue(ALIAS_ATTRIBUTE_NAME, out alias) == false)
      {
        alias = name;
      }
      if (alias != null && alias.Length > 0)
      {
        try
        {
          context.Display.Resources.Add(alias, instance);
        }
        catch (ArgumentException ex)
        {
          throw new RenderException(string.Format("Resource '{0}' is already defined.", alias), ex);
        }
      }
    }

    /// <summary>
    /// Resolves propertyToSetName to a public instance member of targetType. Event values are
    /// parsed by TypeParser into a handler bound to the controller and attached through the
    /// display's AttachmentManager. Property values are converted by TypeParser to the property's
    /// type. Any failure is rethrown as RenderException carrying the raw value and member name. A
    /// missing member is an error except for 'Name', which is tolerated so any element may carry a
    /// resource name.
    /// </summary>
    protected virtual void SetProperty(Type targetType, object target, string propertyToSetName, string newValue, RenderContext context)
    {
      MemberInfo propertyOrEvent;
      if (Reflector.GetTypeMember(targetType, propertyToSetName, BindingFlags.Public | BindingFlags.Instance, out propertyOrEvent))
      {
        switch (propertyOrEvent.MemberType)
        {
          case MemberTypes.Event:
            var eventInfo = (EventInfo)propertyOrEvent;
            try
            {
              context.Display.AttachmentManager.Attach(target, eventInfo, TypeParser.Parse(eventInfo.EventHandlerType, context.Controller, newValue));
            }
            catch (Exception ex)
            {
              throw new RenderException(string.Format("Unable to attach handler '{0}' to event '{1}' on type {2}.", newValue, eventInfo.Name, targetType.FullName), ex);
            }
            break;
          case MemberTypes.Property:
            PropertyInfo targetProperty = (PropertyInfo)propertyOrEvent;
            try
            {
              targetProperty.SetValue(target, TypeParser.Parse(targetProperty.PropertyType, newValue, context), null);
            }
            catch (Exception ex)
            {
              throw new RenderException(string.Format("Unable to assign value '{0}' to property '{1}' on type '{2}'.",
                                                      newValue,
                                                      targetProperty.Name,
                                                      targetType.FullName),
                                        ex);
            }
            break;
        }
      }
      else if (propertyToSetName != Renderer.NAME_ATTRIBUTE_NAME) // Tolerate the Name="xxx" attribute 
      {
        throw new RenderException(string.Format("Type '{0}' does not contain member '{1}'.", targetType.FullName, propertyToSetName));
      }
    }

    protected static Boolean IsPropertyElement(String nodeName)
    {
      return nodeName.IndexOf(PROPERTY_DELIMITER) > 0;
    }

    /// <summary>
    /// Walks a dotted path from target, skipping the first token. For 'Label.Font.Size' it reads
    /// Font on target and then Size on that value. Returns the PropertyContext of the last token,
    /// or null when the path has no dot; a null intermediate value throws NullReferenceException.
    /// </summary>
    protected static PropertyContext GetProperty(string propertyPathDotDelimited, object target)
    {
      string[] tokens = propertyPathDotDelimited.Split(Renderer.PROPERTY_DELIMITER);
      PropertyContext propertyContext = null;
      for (int t = 1; t < tokens.Length; t++)
      {
        if (target == null) throw new NullReferenceException();
        propertyContext = new PropertyContext(tokens[t], target);
        target = propertyContext.Value;
      }
      return propertyContext;
    }

    /// <summary>
    /// Filled once by the constructor and read in order by RenderElement.
    /// </summary>
    private readonly List<ILayoutEngine> m_layoutEngines = new List<ILayoutEngine>();
  }
}
