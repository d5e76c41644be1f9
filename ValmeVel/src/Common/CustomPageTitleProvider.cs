/*
 * Holds a page title, description and icon URL for IPageTitleProvider, and reports title editing,
 * description editing and hierarchy management as unavailable; UpdateTitle and UpdateDescription
 * simply store the new text.
 */
using Brareza.WebControls;

namespace ValmeVel.Common
{

    public class CustomPageTitleProvider : IPageTitleProvider
    {

        #region IPageTitleProvider Properties

        public bool CanEditDescription
        {
            get { return false; }
        }

        public bool CanEditTitle
        {
            get { return false; }
        }

        public IMenuProvider ContextMenuDataProvider
        {
            // No context menu is offered; callers receive null.
            get { return null; }
        }

        public string Description { get; set; }

        public string IconUrl { get; set; }

        public bool IsHierarchyManaged
        {
            get { return false; }
        }

        public string Title { get; set; }

        public void UpdateDescription( string newDescription )
        {
            Description = newDescription;
        }

        public void UpdateTitle( string newTitle )
        {
            Title = newTitle;
        }

        #endregion IPageTitleProvider Properties

    }
}
