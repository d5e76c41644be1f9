/*
 * The composite check box tells its listeners of every change of state, whether it is ticked in code
 * or by a click on its caption.
 */
using System;
using System.Reflection;
using Xunit;

namespace FenriNor.Forms.Tests
{
    public class CheckBoxTests
    {
        [Fact]
        public void TickingInCodeOrByTheCaptionRaisesCheckStateChanged()
        {
            FenriNor.Forms.CheckBox box = new FenriNor.Forms.CheckBox();
            int changes = 0;
            box.CheckStateChanged += delegate(object sender, EventArgs e) { Assert.Same(box, sender); changes++; };

            box.Checked = true;
            typeof(FenriNor.Forms.CheckBox).GetMethod("CheckBox_Click", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(box, new object[] { box, EventArgs.Empty });

            Assert.Equal(2, changes);
            Assert.False(box.Checked);
        }
    }
}
