/*
 * The value parsers on each prefix they know: '#' resources, from the host's assembly or the one a
 * namespace names, '##' escapes, '$' static members and system values, '^' display resources and
 * their members, a null one ending the path, '!' the controller, '@' files, and the plain forms.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using FenriNor.Forms.Application;
using Xunit;

namespace FenriNor.Forms.Tests
{
    /// <summary>
    /// Runs TypeParser against a real RenderContext and shows, for each target type, which prefixes
    /// it accepts. The context is built from three parts: a controller object, a Display with
    /// resources, and an XmlReader whose root element declares the namespace prefixes t, s and
    /// scan. Each prefix maps to a namespace with its assembly in brackets. The constructor creates
    /// a FormsApplicationManager only for its side effect and then adds a TextBox resource. Later
    /// '^box' values read members of that TextBox.
    /// </summary>
    public class ParserTests : IDisposable
    {
        private readonly Display m_display = new Display();
        private readonly TestState m_controller = new TestState { Value = "from controller" };
        private readonly XmlReader m_reader;
        private readonly RenderContext m_context;

        public ParserTests()
        {
            // The manager makes the host's assembly the one '#' and '@' values are read from.
            new FormsApplicationManager(new TestHost());
            m_reader = XmlReader.Create(new StringReader("<r xmlns:t='FenriNor.Forms.Tests[FenriNor.Forms.Tests]' xmlns:s='FenriNor.Forms.Tests.Strings[FenriNor.Forms.Tests]' xmlns:scan='FenriNor.Scanning.Resources.Strings[FenriNor.Scanning]'/>"));
            // The reader is moved onto the root element so that its prefix declarations are in
            // scope when the context resolves values such as "#s:Greeting".
            m_reader.MoveToContent();
            m_context = new RenderContext(m_reader, m_controller, m_display);
            m_display.Resources["box"] = new TextBox { Text = "boxed", Location = new Point(3, 4) };
        }

        public void Dispose()
        {
            m_display.Dispose();
        }

        private object Parse(Type type, string value)
        {
            return TypeParser.Parse(type, value, m_context);
        }

        [Fact]
        public void StringsAndObjects()
        {
            // The full resource name and the s: prefix resolve to the same string, and "##" yields
            // the text with one '#' kept.
            Assert.Equal("Enter a whole number:", Parse(typeof(string), "#FenriNor.Forms.Tests.Strings.Greeting"));
            Assert.Equal("Enter a whole number:", Parse(typeof(string), "#s:Greeting"));
            Assert.Equal("ScanManager is not initialized.", Parse(typeof(string), "#scan:ScanManagerNotInitializedException"));
            Assert.Equal("#Greeting", Parse(typeof(string), "##Greeting"));
            Assert.Equal("plain", Parse(typeof(string), "plain"));
            // "!Value" reads a member of the controller, and a bare "!" returns the controller
            // itself.
            Assert.Equal("from controller", Parse(typeof(string), "!Value"));
            Assert.Same(m_controller, Parse(typeof(object), "!"));
            Assert.Equal("boxed", Parse(typeof(object), "^box.Text"));
            // Tag is null, so the path ends there and null is returned instead of an error.
            Assert.Null(Parse(typeof(object), "^box.Tag"));
            Assert.Null(Parse(typeof(object), "$Null"));
            Assert.Equal(int.MaxValue, Parse(typeof(object), "$System.Int32.MaxValue"));
            // Assert.Same shows that the static member is returned as the same instance.
            Assert.Same(TestState.Log, Parse(typeof(object), "$t:TestState.Log"));
            Assert.Throws<ArgumentException>(() => Parse(typeof(string), "#FenriNor.Forms.Tests.Strings.Missing"));
            Assert.Equal(DockStyle.Fill, Parse(typeof(DockStyle), "Fill"));
            // The decimal is formatted with the current UI culture, because the parser reads
            // numbers in that culture.
            Assert.Equal(12.5m, Parse(typeof(decimal), (12.5m).ToString(CultureInfo.CurrentUICulture)));
        }

        [Fact]
        public void ColorsAndFonts()
        {
            // Six hex digits give an opaque colour with alpha 255. With eight digits, the first
            // pair is the alpha, here 0x80.
            Assert.Equal(Color.FromArgb(255, 0x12, 0x34, 0x56), Parse(typeof(Color), "#123456"));
            Assert.Equal(Color.FromArgb(0x80, 0x12, 0x34, 0x56), Parse(typeof(Color), "#80123456"));
            Assert.Equal(SystemColors.Window, Parse(typeof(Color), "$Window"));
            Assert.Equal(Color.Red, Parse(typeof(Color), "Red"));
            Assert.Equal(Color.Empty, Parse(typeof(Color), "Empty"));
            // An empty string gives Color.Empty, the same result as the name "Empty".
            Assert.Equal(Color.Empty, Parse(typeof(Color), ""));
            m_display.Resources["colour"] = Color.Blue;
            Assert.Equal(Color.Blue, Parse(typeof(Color), "^colour"));

            var font = (Font)Parse(typeof(Font), "Verdana, 8.25, Point, Bold");
            Assert.Equal(8.25f, font.Size);
            Assert.Equal(FontStyle.Bold, font.Style);
            // A spec that differs only by the spaces after its commas returns the very same Font
            // instance.
            Assert.Same(font, Parse(typeof(Font), "Verdana,8.25,Point,Bold"));
            Assert.Equal(GraphicsUnit.Pixel, ((Font)Parse(typeof(Font), "Verdana,10,Pixel")).Unit);
            Assert.Equal(SystemFonts.DialogFont, Parse(typeof(Font), "$DialogFont"));
            // A bare family name is rejected. At least family, size and unit are needed, and the
            // style may be left out.
            Assert.Throws<ArgumentException>(() => Parse(typeof(Font), "Verdana"));
        }

        [Fact]
        public void ImagesPointsSizesAndTheRest()
        {
            Assert.Equal(new Size(1, 1), ((Image)Parse(typeof(Image), "#FenriNor.Forms.Tests.Dot.png")).Size);
            Assert.Equal(new Size(1, 1), ((Image)Parse(typeof(Bitmap), "#t:Dot.png")).Size);
            string file = "dot-" + Guid.NewGuid().ToString("N") + ".png";
            // "@" values are read as files under the startup path, so the bitmap is saved there
            // under a unique name and deleted after it has been parsed.
            using (var bitmap = new Bitmap(3, 2))
                bitmap.Save(Path.Combine(Reflector.GetApplicationStartupPath(), file));
            Assert.Equal(new Size(3, 2), ((Image)Parse(typeof(Image), "@" + file)).Size);
            File.Delete(Path.Combine(Reflector.GetApplicationStartupPath(), file));

            // A single number sets both X and Y, and a single number for Size sets both sides.
            Assert.Equal(new Point(5, 5), Parse(typeof(Point), "5"));
            Assert.Equal(new Point(3, -4), Parse(typeof(Point), "3, -4"));
            Assert.Equal(new Point(3, 4), Parse(typeof(Point), "^box.Location"));
            Assert.Equal(new Size(6, 6), Parse(typeof(Size), "6"));
            Assert.Equal(new Size(6, 7), Parse(typeof(Size), "6,7"));
            Assert.Throws<ArgumentException>(() => Parse(typeof(Size), "1,2,3"));

            Assert.Equal(new Padding(1), Parse(typeof(Padding), "1"));
            // Two values give left and right from the first and top and bottom from the second, so
            // "1,2" becomes Padding(1, 2, 1, 2). With three values the third is the right side and
            // the bottom copies the top.
            Assert.Equal(new Padding(1, 2, 1, 2), Parse(typeof(Padding), "1,2"));
            Assert.Equal(new Padding(1, 2, 3, 2), Parse(typeof(Padding), "1,2,3"));
            Assert.Equal(new Padding(1, 2, 3, 4), Parse(typeof(Padding), "1,2,3,4"));

            var id = Guid.NewGuid();
            Assert.Equal(id, Parse(typeof(Guid), id.ToString()));

            // With "$", Number and DateTime give the invariant formats, while plain "Number" gives
            // the current culture's format. An unknown name such as "Currency" throws
            // FormatException.
            Assert.Same(NumberFormatInfo.InvariantInfo, Parse(typeof(IFormatProvider), "$Number"));
            Assert.Same(DateTimeFormatInfo.InvariantInfo, Parse(typeof(IFormatProvider), "$DateTime"));
            Assert.Same(NumberFormatInfo.CurrentInfo, Parse(typeof(IFormatProvider), "Number"));
            Assert.Throws<FormatException>(() => Parse(typeof(IFormatProvider), "Currency"));
        }
    }
}
