/*
 * Shows the wait cursor while any instance is alive; a static counter lets nested uses overlap,
 * and only the last Dispose restores the default cursor.
 */
using System;
using System.Windows.Forms;

namespace FenriNor.Forms
{
    public class WaitCursor : IDisposable
    {
        static int count = 0;

        public WaitCursor()
        {
            if (Cursor.Current != Cursors.WaitCursor)
            {
                Cursor.Current = Cursors.WaitCursor;
            }

            count++;
        }

        public void Dispose()
        {
            count--;
            if (count == 0) Cursor.Current = Cursors.Default;
        }
    }
}
