/*
 * Style merging: the wildcard first, then each type from the most basic up to the element's own,
 * the named style after its type's, a Base style under the one naming it, "~" dropping an entry
 * and Strict styles kept to their exact type.
 */
using System.Windows.Forms;
using Xunit;

namespace FenriNor.Forms.Tests
{
    public class StyleSheetTests
    {
        private class PlainButton : Button
        {
        }

        [Fact]
        public void StylesMergeFromTheWildcardUpToTheOwnType()
        {
            new FenriNor.Forms.Application.FormsApplicationManager(new TestHost());
            var sheet = new StyleSheet();
            sheet.Load("#FenriNor.Forms.Tests.Styles.xml");

            var title = sheet.GetStyle(typeof(Label), new Label(), "Title");
            Assert.Equal("Verdana,12,Point,Bold", title["Font"]);
            Assert.Equal("#F0F0F0", title["BackColor"]);
            Assert.Equal("Navy", title["ForeColor"]);
            Assert.Equal("true", title["AutoSize"]);
            Assert.False(title.ContainsKey("TabStop"));

            var plain = sheet.GetStyle(typeof(Label), new Label(), null);
            Assert.Equal("Gray", plain["ForeColor"]);
            Assert.Equal("false", plain["TabStop"]);
            Assert.False(plain.ContainsKey("Font"));

            var box = sheet.GetStyle(typeof(TextBox), new TextBox(), "Wide");
            Assert.Equal("White", box["BackColor"]);
            Assert.Equal("240", box["Width"]);
            Assert.Equal("true", box["ReadOnly"]);
            // Each call hands out its own copy of the cached style.
            box["Width"] = "1";
            Assert.Equal("240", sheet.GetStyle(typeof(TextBox), new TextBox(), "Wide")["Width"]);

            Assert.Equal("Only a button", sheet.GetStyle(typeof(Button), new Button(), "Exact")["Text"]);
            Assert.False(sheet.GetStyle(typeof(PlainButton), new PlainButton(), "Exact").ContainsKey("Text"));
        }
    }
}
