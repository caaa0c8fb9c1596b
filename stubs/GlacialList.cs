// Stand-in for the GlacialComponents.Controls list control, which cannot be had here. It keeps the
// members the control calls (GlacialList.Items/Columns, GLItem.Text/Tag/SubItems[i].Text,
// GLItemCollection) and shows the rows in a Windows Forms ListView in details view.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GlacialComponents.Controls
{
    public class GlacialList : UserControl
    {
        private readonly ListView view = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public GlacialList()
        {
            Controls.Add(view);
            Columns = new GLColumnCollection(view);
            Items = new GLItemCollection(view);
            view.Click += (s, e) => OnClick(e);
        }

        public GLColumnCollection Columns { get; private set; }
        public GLItemCollection Items { get; private set; }
    }

    public class GLColumnCollection
    {
        private readonly ListView view;
        internal GLColumnCollection(ListView view) { this.view = view; }

        public int Count { get { return view.Columns.Count; } }
        public void Add(string text, int width) { view.Columns.Add(text, width); }
    }

    public class GLItemCollection : IEnumerable
    {
        private readonly ListView view;
        private readonly List<GLItem> items = new List<GLItem>();
        internal GLItemCollection(ListView view) { this.view = view; }

        public int Count { get { return items.Count; } }
        public object this[int index] { get { return items[index]; } }

        public GLItem Add(string text)
        {
            GLItem item = new GLItem(new ListViewItem(text));
            items.Add(item);
            view.Items.Add(item.Row);
            return item;
        }

        public void Remove(GLItem item)
        {
            items.Remove(item);
            view.Items.Remove(item.Row);
        }

        public void Clear()
        {
            items.Clear();
            view.Items.Clear();
        }

        public int FindItemIndex(GLItem item) { return items.IndexOf(item); }
        public IEnumerator GetEnumerator() { return items.ToArray().GetEnumerator(); }
    }

    public class GLItem
    {
        internal readonly ListViewItem Row;
        internal GLItem(ListViewItem row) { Row = row; SubItems = new GLSubItemCollection(row); }

        public string Text { get { return Row.Text; } set { Row.Text = value; } }
        public object Tag { get; set; }
        public GLSubItemCollection SubItems { get; private set; }
    }

    public class GLSubItemCollection
    {
        private readonly ListViewItem row;
        internal GLSubItemCollection(ListViewItem row) { this.row = row; }

        public GLSubItem this[int index]
        {
            get
            {
                while (row.SubItems.Count <= index)
                    row.SubItems.Add("");
                return new GLSubItem(row.SubItems[index]);
            }
        }
    }

    public class GLSubItem
    {
        private readonly ListViewItem.ListViewSubItem cell;
        internal GLSubItem(ListViewItem.ListViewSubItem cell) { this.cell = cell; }

        public string Text { get { return cell.Text; } set { cell.Text = value; } }
    }
}
