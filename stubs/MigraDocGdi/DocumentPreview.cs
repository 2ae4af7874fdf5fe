// Stand-in for MigraDoc's DocumentPreview control (GDI build, not served): lays the document out with MigraDocCore and shows its pages as blank sheets.
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.IO;
using MigraDocCore.Rendering;
using PdfSharpCore.Drawing;
using System;
using System.Drawing;
using System.Windows.Forms;
using BorderStyle = System.Windows.Forms.BorderStyle;
using Color = System.Drawing.Color;

namespace MigraDoc.Rendering.Forms
{
    /// <summary>
    /// Only three zoom modes are defined here, while MigraDoc's Zoom enum also has fixed
    /// percentages and TextFit.
    /// </summary>
    public enum Zoom { BestFit, FullPage, OriginalSize }

    public class DocumentPreview : Panel
    {
        private const int ScreenDpi = 96, Gap = 8, MinZoom = 10, MaxZoom = 800;
        private Document document;
        private int page, zoomPercent = 100;
        private Zoom zoom = Zoom.OriginalSize;
        private bool fitting;                   // Zoom (not ZoomPercent) was set last: refit when resized
        private Color desktopColor = SystemColors.ControlDark, pageColor = Color.White;
        private Size pageSize = new Size(827, 1169);

        public DocumentPreview()
        {
            AutoScroll = true;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public DocumentRenderer Renderer { get; private set; }

        public XPrivateFontCollection PrivateFonts { get; set; }

        public Document Document
        {
            get => document;
            set
            {
                document = value;
                Renderer = null;
                if (value != null)
                {
                    Renderer = new DocumentRenderer(value) { PrivateFonts = PrivateFonts };
                    Renderer.PrepareDocument();
                }
                Page = 1;
            }
        }

        public string Ddl
        {
            get => document == null ? null : DdlWriter.WriteToString(document);
            set => Document = value == null ? null : DdlReader.DocumentFromString(value);
        }

        public int PageCount => Renderer?.FormattedDocument.PageCount ?? 0;

        public int Page
        {
            get => page;
            set { page = Math.Min(Math.Max(value, 1), PageCount); Invalidate(); }
        }

        public void FirstPage() => Page = 1;
        public void PrevPage() => Page = page - 1;
        public void NextPage() => Page = page + 1;
        public void LastPage() => Page = PageCount;

        // Page size in 1/100 inch.
        public Size PageSize
        {
            get => pageSize;
            set { pageSize = value; Fit(); }
        }

        public Color DesktopColor
        {
            get => desktopColor;
            set { desktopColor = value; Invalidate(); }
        }

        public Color PageColor
        {
            get => pageColor;
            set { pageColor = value; Invalidate(); }
        }

        public Zoom Zoom
        {
            get => zoom;
            set { zoom = value; fitting = true; Fit(); }
        }

        public int ZoomPercent
        {
            get => zoomPercent;
            set { fitting = false; SetPercent(value); }
        }

        private Size SheetSize => new Size(pageSize.Width * ScreenDpi * zoomPercent / 10000, pageSize.Height * ScreenDpi * zoomPercent / 10000);

        private void SetPercent(int percent)
        {
            zoomPercent = Math.Min(Math.Max(percent, MinZoom), MaxZoom);
            var sheet = SheetSize;
            AutoScrollMinSize = new Size(sheet.Width + 2 * Gap, sheet.Height + 2 * Gap);
            Invalidate();
        }

        private void Fit()
        {
            if (!fitting || pageSize.Width <= 0 || pageSize.Height <= 0)
            {
                SetPercent(zoomPercent);
                return;
            }
            double width = pageSize.Width * ScreenDpi / 100.0, height = pageSize.Height * ScreenDpi / 100.0;
            var border = BorderStyle == BorderStyle.Fixed3D ? SystemInformation.Border3DSize : BorderStyle == BorderStyle.FixedSingle ? SystemInformation.BorderSize : Size.Empty;
            var room = Size - new Size(2 * (border.Width + Gap), 2 * (border.Height + Gap));    // inside the border, without scroll bars
            if (zoom == Zoom.OriginalSize)
                SetPercent(100);
            else if (zoom == Zoom.BestFit)          // page width fills the width beside a vertical scroll bar
                SetPercent((int)(100 * (room.Width - SystemInformation.VerticalScrollBarWidth) / width));
            else
                SetPercent((int)(100 * Math.Min(room.Width / width, room.Height / height)));
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Fit();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(desktopColor);
            if (page < 1)
                return;
            var sheet = SheetSize;
            int x = Math.Max(Gap, (ClientSize.Width - sheet.Width) / 2) + AutoScrollPosition.X;
            int y = Gap + AutoScrollPosition.Y;
            using (var brush = new SolidBrush(pageColor))
                e.Graphics.FillRectangle(brush, x, y, sheet.Width, sheet.Height);
            e.Graphics.DrawRectangle(Pens.Black, x, y, sheet.Width - 1, sheet.Height - 1);
        }
    }
}
