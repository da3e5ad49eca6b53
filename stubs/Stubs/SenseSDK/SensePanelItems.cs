// Stand-in for SenseSDK's list items: plain WinForms controls that SenseListControl stacks.
// A tap is a click on the item, or on the button, combo box or text box that it holds.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using StedySoft.SenseSDK.DrawingCE;

namespace StedySoft.SenseSDK
{
    public enum ItemStatus
    {
        Off,
        On
    }

    public abstract class SensePanelBaseItem : Control, SenseListControl.ISenseListItem
    {
        protected SensePanelBaseItem(string name)
        {
            Name = name;
            Height = 40;
            BackColor = Color.White;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        internal SenseListControl List
        {
            get { return Parent as SenseListControl; }
        }

        // Shows a changed value at once, even while the program keeps the UI thread busy.
        protected void Redraw()
        {
            Invalidate(true);
            if (IsHandleCreated && Visible)
            {
                Update();
            }
        }
    }

    public abstract class SensePanelTextItem : SensePanelBaseItem
    {
        private string _primaryText = "";
        private string _secondaryText = "";

        protected SensePanelTextItem(string name) : base(name)
        {
        }

        public string PrimaryText
        {
            get { return _primaryText; }
            set { _primaryText = value ?? ""; Redraw(); }
        }

        public string SecondaryText
        {
            get { return _secondaryText; }
            set { _secondaryText = value ?? ""; Redraw(); }
        }

        protected virtual string Mark
        {
            get { return null; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int right = Width - (Mark == null ? 6 : 30);
            using (Font bold = new Font(Font, FontStyle.Bold))
            using (Brush gray = new SolidBrush(Color.DimGray))
            {
                g.DrawString(PrimaryText, bold, Brushes.Black, new RectangleF(6, 3, right - 6, 18));
                g.DrawString(SecondaryText, Font, gray, new RectangleF(6, 21, right - 6, Height - 22));
            }
            if (Mark != null)
            {
                g.DrawString(Mark, Font, Brushes.Black, Width - 26, (Height - Font.Height) / 2);
            }
            g.DrawLine(Pens.LightGray, 0, Height - 1, Width, Height - 1);
        }
    }

    public class SensePanelItem : SensePanelTextItem
    {
        public SensePanelItem() : this("") { }

        public SensePanelItem(string name) : base(name) { }

        // Kept only: the stand-in draws every text from the left.
        public SenseFont.PanelTextLineHeight PrimaryTextLineHeight { get; set; }
        public SenseFont.PanelTextAlignment PrimaryTextAlignment { get; set; }
        public SenseFont.PanelTextAlignment SecondaryTextAlignment { get; set; }
    }

    public class SensePanelDividerItem : SensePanelBaseItem
    {
        public SensePanelDividerItem(string name, string text) : base(name)
        {
            Text = text;
            Height = 22;
            BackColor = Color.FromArgb(90, 90, 90);
            ForeColor = Color.White;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Brush brush = new SolidBrush(ForeColor))
            {
                e.Graphics.DrawString(Text, Font, brush, new RectangleF(6, 3, Width - 12, Height - 3));
            }
        }
    }

    public class SensePanelMoreItem : SensePanelTextItem
    {
        private readonly List<SenseListControl.ISenseListItem> _children = new List<SenseListControl.ISenseListItem>();

        public SensePanelMoreItem() : this("") { }

        public SensePanelMoreItem(string name) : base(name) { }

        public List<SenseListControl.ISenseListItem> Children
        {
            get { return _children; }
        }

        // Kept only: the stand-in does not animate.
        public bool ButtonAnimation { get; set; }
        public bool ProcessEntireButton { get; set; }

        protected override string Mark
        {
            get { return ">"; }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (List != null)
            {
                List.ShowChildren(this);
            }
        }
    }

    public class SensePanelRadioItem : SensePanelTextItem
    {
        public delegate void StatusEventHandler(object Sender, ItemStatus Status);

        public event StatusEventHandler OnStatusChanged;

        private ItemStatus _status;

        public SensePanelRadioItem(string name) : base(name) { }

        public string GroupName { get; set; }

        // Kept only: the stand-in does not animate.
        public bool ButtonAnimation { get; set; }
        public bool ProcessEntireButton { get; set; }

        public ItemStatus Status
        {
            get { return _status; }
            set { _status = value; Redraw(); }
        }

        public int Index
        {
            get { return List == null ? -1 : List.IndexOf(this); }
        }

        protected override string Mark
        {
            get { return _status == ItemStatus.On ? "(•)" : "( )"; }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (List != null)
            {
                foreach (Control item in List.Controls)
                {
                    SensePanelRadioItem radio = item as SensePanelRadioItem;
                    if (radio != null && radio != this && radio.GroupName == GroupName)
                    {
                        radio.Status = ItemStatus.Off;
                    }
                }
            }
            Status = ItemStatus.On;
            if (OnStatusChanged != null)
            {
                OnStatusChanged(this, _status);
            }
        }
    }

    public class SensePanelCheckboxItem : SensePanelTextItem
    {
        public delegate void StatusEventHandler(object Sender, ItemStatus Status);

        public event StatusEventHandler OnStatusChanged;

        private ItemStatus _status;

        public SensePanelCheckboxItem(string name) : base(name) { }

        public ItemStatus Status
        {
            get { return _status; }
            set { _status = value; Redraw(); }
        }

        protected override string Mark
        {
            get { return _status == ItemStatus.On ? "[x]" : "[ ]"; }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Status = _status == ItemStatus.On ? ItemStatus.Off : ItemStatus.On;
            if (OnStatusChanged != null)
            {
                OnStatusChanged(this, _status);
            }
        }
    }

    // An item that shows a label above a control of its own.
    public abstract class SensePanelLabeledItem : SensePanelBaseItem
    {
        private string _labelText = "";

        protected SensePanelLabeledItem(string name, Control control) : base(name)
        {
            Height = 50;
            control.Dock = DockStyle.Bottom;
            Controls.Add(control);
        }

        public string LabelText
        {
            get { return _labelText; }
            set { _labelText = value ?? ""; Redraw(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawString(LabelText, Font, Brushes.Black, new RectangleF(6, 3, Width - 12, 18));
        }
    }

    public class SensePanelButtonItem : SensePanelLabeledItem
    {
        public delegate void ClickEventHandler(object Sender);

        public new event ClickEventHandler OnClick;

        private readonly Button _button;

        public SensePanelButtonItem(string name) : this(name, new Button()) { }

        private SensePanelButtonItem(string name, Button button) : base(name, button)
        {
            _button = button;
            _button.Click += delegate
            {
                if (OnClick != null)
                {
                    OnClick(this);
                }
            };
        }

        public override string Text
        {
            get { return _button.Text; }
            set { _button.Text = value; }
        }
    }

    public class SensePanelComboItem : SensePanelLabeledItem
    {
        public class Item
        {
            public Item(string text, object value)
            {
                Text = text;
                Value = value;
            }

            public string Text { get; private set; }
            public object Value { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }

        public delegate void SelectedValueChangedEventHandler(object Sender, object Value);

        public event SelectedValueChangedEventHandler OnSelectedValueChanged;

        private readonly List<Item> _items = new List<Item>();
        private readonly ComboBox _comboBox;
        private bool _settingUp;

        public SensePanelComboItem() : this("") { }

        public SensePanelComboItem(string name) : this(name, new ComboBox()) { }

        private SensePanelComboItem(string name, ComboBox comboBox) : base(name, comboBox)
        {
            _comboBox = comboBox;
            _comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _comboBox.SelectedIndexChanged += delegate
            {
                if (!_settingUp && _comboBox.SelectedIndex >= 0 && OnSelectedValueChanged != null)
                {
                    OnSelectedValueChanged(this, _items[_comboBox.SelectedIndex].Value);
                }
            };
        }

        public List<Item> Items
        {
            get { return _items; }
        }

        public int SelectedIndex
        {
            get { FillComboBox(); return _comboBox.SelectedIndex; }
            set
            {
                FillComboBox();
                _settingUp = true;
                _comboBox.SelectedIndex = value;
                _settingUp = false;
            }
        }

        // Hands the items added to Items on to the combo box before it is used.
        private void FillComboBox()
        {
            if (_comboBox.Items.Count == _items.Count)
            {
                return;
            }
            _settingUp = true;
            _comboBox.Items.Clear();
            _comboBox.Items.AddRange(_items.ToArray());
            _settingUp = false;
        }

        protected override void OnParentChanged(EventArgs e)
        {
            FillComboBox();
            base.OnParentChanged(e);
        }
    }

    public class SensePanelTextboxItem : SensePanelLabeledItem
    {
        private readonly TextBox _textBox;

        public SensePanelTextboxItem(string name) : this(name, new TextBox()) { }

        private SensePanelTextboxItem(string name, TextBox textBox) : base(name, textBox)
        {
            _textBox = textBox;
            _textBox.TextChanged += delegate { OnTextChanged(EventArgs.Empty); };
        }

        public override string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }
    }

    public class SensePanelTrackbarItem : SensePanelBaseItem
    {
        private readonly ProgressBar _progressBar = new ProgressBar();

        public SensePanelTrackbarItem(string name) : base(name)
        {
            Height = 50;
            _progressBar.Dock = DockStyle.Bottom;
            Controls.Add(_progressBar);
        }

        // Kept only: the stand-in does not animate.
        public bool ButtonAnimation { get; set; }
        public bool ProcessEntireButton { get; set; }

        public void AnimateValueTo(int percent)
        {
            _progressBar.Value = Math.Max(_progressBar.Minimum, Math.Min(_progressBar.Maximum, percent));
            Redraw();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Redraw();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawString(Text, Font, Brushes.Black, new RectangleF(6, 3, Width - 12, 18));
        }
    }
}
