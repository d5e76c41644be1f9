/*
 * Extends Renderer so a presentation root may name a stylesheet whose style supplies default
 * attribute values for each element, with the element's own attributes overriding them. Loaded
 * stylesheets are cached statically by their source string and shared by all renderers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FenriNor.Forms.Validation;

namespace FenriNor.Forms
{
  public class StyledRenderer  : Renderer
  {
    private const string STYLESHEET_ATTRIBUTE_NAME = "stylesheet";
    private const string STYLE_ATTRIBUTE_NAME = "bm:Style";

    /// <summary>
    /// Set for each Render call by ParsePresentationAttributes. Null means no stylesheet, and
    /// SetProperties then falls back to the base behaviour.
    /// </summary>
    private StyleSheet m_stylesheet;

    private static readonly Dictionary<string, StyleSheet> s_stylesheetCache = new Dictionary<string, StyleSheet>();

    protected override void ParsePresentationAttributes(System.Xml.XmlReader xpdReader)
    {
      // Reset first so a document without the attribute does not reuse the stylesheet from a
      // previous render.
      m_stylesheet = null;
      var source = xpdReader[STYLESHEET_ATTRIBUTE_NAME];
      if (string.IsNullOrEmpty(source) == false &&
          s_stylesheetCache.TryGetValue(source, out m_stylesheet) == false)
      {
        var stylesheet = new StyleSheet();
        try
        {
          stylesheet.Load(source);
          // Cached only after a successful load, so a failing source is tried again on the next
          // render.
          s_stylesheetCache[source] = stylesheet;
          m_stylesheet = stylesheet;
        }
        catch (Exception ex)
         {
          throw new RenderException(String.Format("Unable to load stylesheet '{0}'", source), ex);
        }
      }
    }

    protected override void SetProperties(System.Xml.XmlReader xpdReader, Type targetType, object target, RenderContext context)
    {
      if (m_stylesheet != null)
      {
        Style localStyle = m_stylesheet.GetStyle(targetType, target, xpdReader[STYLE_ATTRIBUTE_NAME]);

        string localAlias = null;
        while (xpdReader.MoveToNextAttribute())
        {
          if (xpdReader.Prefix != XML_NAMESPACE_PREFIX)
          {
            if (xpdReader.Name == Renderer.NAME_ATTRIBUTE_NAME)
            {
              localAlias = xpdReader.Value;
            }
            // Written after the style lookup, so an element attribute replaces a style entry with
            // the same name.
            localStyle[xpdReader.Name] = xpdReader.Value;
          }
        }
        xpdReader.MoveToElement();

        foreach (var kvp in localStyle)
        {
          // Keys with a prefix, such as bm:Name, become extensions, which lets AddToResources see
          // an alias; plain keys are assigned as members.
          if (kvp.Key.IndexOf(':') == -1)
          {
            SetProperty(targetType, target, kvp.Key, kvp.Value, context);
          }
          else
          {
            context.Extensions[kvp.Key] = kvp.Value;
          }
        }

        AddToResources(localAlias, target, context);
      }
      else
      {
        base.SetProperties(xpdReader, targetType, target, context);
      }
    }
  }
}
