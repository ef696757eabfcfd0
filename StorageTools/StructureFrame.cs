using System.Windows.Controls;
using System.Windows.Media;
using NStorage;

namespace StorageTools
{
    /// <summary>
    /// Shows the items of a read structure as text: the objects with their fields, error items included.
    /// </summary>
    public class StructureFrame : UserControl
    {
        private readonly TextBox text;
        private DataStructure structure;

        /// <summary>
        /// The text box is read-only and scrolls both ways, so long lines of the printed list are
        /// not wrapped.
        /// </summary>
        public StructureFrame()
        {
            text = new TextBox();
            text.IsReadOnly = true;
            text.FontFamily = new FontFamily("Consolas, Courier New");
            text.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            text.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Content = text;
        }

        public DataStructure Structure
        {
            get { return structure; }
            set
            {
                structure = value;
                // A null structure clears the text. The list is printed once on assignment; later
                // changes to its items are not shown.
                text.Text = structure == null ? string.Empty : BaseObjectDataItem.PrintList(structure.Items);
            }
        }
    }
}
