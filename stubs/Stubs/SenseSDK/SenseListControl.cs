// Stand-in for SenseSDK's SenseListControl: a WinForms list that stacks its items top to bottom
// and shows the children of a SensePanelMoreItem in place of its own items when that item is tapped.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace StedySoft.SenseSDK
{
    public class SenseListControl : FlowLayoutPanel
    {
        public interface ISenseListItem
        {
            object Tag { get; set; }
        }

        public delegate void BeforeShowItemChildrenHandler(ISenseListItem Sender, ref bool Cancel);
        public delegate void ShowItemChildrenHandler(ISenseListItem Sender);
        public delegate void HideItemChildrenHandler(ISenseListItem Sender);

        public event BeforeShowItemChildrenHandler OnBeforeShowItemChildren;
        public event ShowItemChildrenHandler OnShowItemChildren;
        public event HideItemChildrenHandler OnHideItemChildren;

        // Kept only: the stand-in scrolls with a plain scroll bar.
        public ISenseListItem FocusedItem { get; set; }
        public bool IsSecondaryScrollType { get; set; }
        public int MinimumMovement { get; set; }
        public bool ShowScrollIndicator { get; set; }
        public float Springback { get; set; }
        public int ThreadSleep { get; set; }
        public int TopIndex { get; set; }
        public float Velocity { get; set; }

        private readonly List<ISenseListItem> _items = new List<ISenseListItem>();
        private readonly Stack<SensePanelMoreItem> _parents = new Stack<SensePanelMoreItem>();

        public SenseListControl()
        {
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            AutoScroll = true;
            BackColor = Color.White;
        }

        // The items of the level shown: the list's own, or the children of the item opened last.
        private List<ISenseListItem> Shown
        {
            get { return _parents.Count == 0 ? _items : _parents.Peek().Children; }
        }

        public ISenseListItem this[int index]
        {
            get { return Shown[index]; }
        }

        internal int IndexOf(ISenseListItem item)
        {
            return Shown.IndexOf(item);
        }

        public void BeginUpdate()
        {
            SuspendLayout();
        }

        public void EndUpdate()
        {
            ResumeLayout(true);
        }

        public void AddItem(ISenseListItem item)
        {
            _items.Add(item);
            if (_parents.Count == 0)
            {
                Controls.Add((Control)item);
            }
        }

        public void Clear()
        {
            _items.Clear();
            _parents.Clear();
            Controls.Clear();
        }

        public void ScrollIntoView(ISenseListItem item)
        {
            ScrollControlIntoView((Control)item);
        }

        internal void ShowChildren(SensePanelMoreItem item)
        {
            bool cancel = false;
            if (OnBeforeShowItemChildren != null)
            {
                OnBeforeShowItemChildren(item, ref cancel);
            }
            if (cancel)
            {
                return;
            }
            _parents.Push(item);
            ShowLevel();
            if (OnShowItemChildren != null)
            {
                OnShowItemChildren(item);
            }
        }

        public void ShowParent()
        {
            if (_parents.Count == 0)
            {
                return;
            }
            SensePanelMoreItem item = _parents.Pop();
            ShowLevel();
            if (OnHideItemChildren != null)
            {
                OnHideItemChildren(item);
            }
        }

        private void ShowLevel()
        {
            SuspendLayout();
            Controls.Clear();
            foreach (ISenseListItem item in Shown)
            {
                Controls.Add((Control)item);
            }
            ResumeLayout(true);
            AutoScrollPosition = Point.Empty;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            foreach (Control item in Controls)
            {
                item.Margin = Padding.Empty;
                item.Width = ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            }
            base.OnLayout(levent);
        }
    }
}
