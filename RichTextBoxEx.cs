using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GuitarGuiLib;

namespace Quaveza
{
    /// <summary>
    /// A rich text box that holds its own links: each is drawn as a link, shows its tooltip while
    /// hovered, and raises LinkClicked with its text when clicked.
    /// </summary>
    public class RichTextBoxEx : RichTextBox
    {
        public class ToolTipDesc
        {
            // Called with the link's data while the mouse is over it, and with null when it leaves.
            public delegate void HoverDelegate(ToolTipDesc tip, object data);

            public string Text;
            public string ToolTip;
            public HoverDelegate Hover;
            public object Data;
            public int Start;

            public ToolTipDesc(string text, string toolTip, HoverDelegate hover, object data, int start)
            {
                Text = text;
                ToolTip = toolTip;
                Hover = hover;
                Data = data;
                Start = start;
            }
        }

        public class RelatedItem
        {
            public string Text;
            public string ToolTip;
            public ToolTipDesc.HoverDelegate Hover;
            public object Data;

            public RelatedItem(string text, string toolTip, ToolTipDesc.HoverDelegate hover, object data)
            {
                Text = text;
                ToolTip = toolTip;
                Hover = hover;
                Data = data;
            }
        }

        private class TextStyle
        {
            public int Start;
            public int Length;
            public Font Font;
            public Color Color;

            public TextStyle(int start, int length, Font font, Color color)
            {
                Start = start;
                Length = length;
                Font = font;
                Color = color;
            }
        }

        private List<ToolTipDesc> links = new List<ToolTipDesc>();
        private List<TextStyle> styles = new List<TextStyle>();
        private ToolTipDesc hoveredLink;
        private ToolTipHelper toolTipHelper = new ToolTipHelper();

        public RichTextBoxEx()
        {
            toolTipHelper.Attach(this, 500, new ToolTipHelper.PopupDelegate(OnToolTipPopup));
        }

        // Forgets the links and styles, whose text Clear() has already removed.
        public void ClearToolTips()
        {
            links.Clear();
            styles.Clear();
            hoveredLink = null;
        }

        public bool FillRelatedList(string title, string[] items, bool pendingReturn)
        {
            return FillRelatedList(title, items, pendingReturn, (int)Font.SizeInPoints);
        }

        public bool FillRelatedList(string title, string[] items, bool pendingReturn, int fontSize)
        {
            RelatedItem[] relatedItems = new RelatedItem[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                relatedItems[i] = new RelatedItem(items[i], null, null, null);
            }
            return FillRelatedListWithTooltips(title, relatedItems, pendingReturn, fontSize);
        }

        /// <summary>
        /// Appends "title: " and the items as links separated by ", ", on a new line when
        /// pendingReturn is true. With no items nothing is appended and pendingReturn comes back
        /// as it was, so the next list knows whether it needs a line break.
        /// </summary>
        public bool FillRelatedListWithTooltips(string title, RelatedItem[] items, bool pendingReturn, int fontSize)
        {
            if (items.Length == 0)
            {
                return pendingReturn;
            }
            appendText(pendingReturn ? "\n" + title + ": " : title + ": ", fontSize, false);
            string separator = "";
            foreach (RelatedItem item in items)
            {
                appendText(separator, fontSize, false);
                appendLink(item.Text, item.ToolTip, item.Hover, item.Data, fontSize);
                separator = ", ";
            }
            applyStyles();
            return true;
        }

        public void AppendTextLinkToolTip(string text, string toolTip, ToolTipDesc.HoverDelegate hover, object data, int fontSize)
        {
            appendLink(text, toolTip, hover, data, fontSize);
            applyStyles();
        }

        private void appendLink(string text, string toolTip, ToolTipDesc.HoverDelegate hover, object data, int fontSize)
        {
            links.Add(new ToolTipDesc(text, toolTip, hover, data, TextLength));
            appendText(text, fontSize, true);
        }

        private void appendText(string text, int fontSize, bool link)
        {
            // Text the caller appended itself since the last call keeps the box's own style.
            int styledEnd = styles.Count == 0 ? 0 : styles[styles.Count - 1].Start + styles[styles.Count - 1].Length;
            if (styledEnd < TextLength)
            {
                styles.Add(new TextStyle(styledEnd, TextLength - styledEnd, Font, ForeColor));
            }
            styles.Add(new TextStyle(TextLength, text.Length,
                new Font(Font.FontFamily, fontSize, link ? FontStyle.Underline : FontStyle.Regular),
                link ? Color.Blue : ForeColor));
            AppendText(text);
        }

        // Mono shifts styles that are set on text at the end of an earlier styled run, so all of
        // them are set again, in order, from text with no styles.
        private void applyStyles()
        {
            Text = Text;
            foreach (TextStyle style in styles)
            {
                Select(style.Start, style.Length);
                SelectionFont = style.Font;
                SelectionColor = style.Color;
            }
            Select(TextLength, 0);
        }

        // The link under a point of the client area, or null.
        private ToolTipDesc linkAt(Point p)
        {
            int index = GetCharIndexFromPosition(p);
            Point next = GetPositionFromCharIndex(index + 1);
            // The nearest character is returned even for a point past the end of a line, so the
            // point must also lie before the next character.
            if (index < 0 || p.X > next.X && next.Y == GetPositionFromCharIndex(index).Y)
            {
                return null;
            }
            foreach (ToolTipDesc link in links)
            {
                // A link counts only while its text is still there: setting Text replaces it.
                if (index >= link.Start && index < link.Start + link.Text.Length
                    && string.CompareOrdinal(Text, link.Start, link.Text, 0, link.Text.Length) == 0)
                {
                    return link;
                }
            }
            return null;
        }

        private void setHoveredLink(ToolTipDesc link)
        {
            if (link == hoveredLink)
            {
                return;
            }
            if (hoveredLink != null && hoveredLink.Hover != null)
            {
                hoveredLink.Hover(hoveredLink, null);
            }
            hoveredLink = link;
            if (link != null && link.Hover != null)
            {
                link.Hover(link, link.Data);
            }
        }

        private string OnToolTipPopup(ToolTipHelper tip, Point clientLocation)
        {
            ToolTipDesc link = linkAt(clientLocation);
            setHoveredLink(link);
            return link == null ? null : link.ToolTip;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            setHoveredLink(null);
            base.OnMouseLeave(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ToolTipDesc link = linkAt(e.Location);
            if (link != null && e.Button == MouseButtons.Left)
            {
                // Raised once the mouse event is over, since a handler may well refill this box.
                BeginInvoke((MethodInvoker)delegate { OnLinkClicked(new LinkClickedEventArgs(link.Text)); });
            }
        }
    }
}
