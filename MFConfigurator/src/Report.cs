/*
 * Builds a printable report from a list of generator callbacks and shows it in a preview window
 * with page navigation, zoom, printing and PDF/RTF export. The constructor stores the generators
 * and calls CreateDocument. CreateDocument sizes the page from the shared printer settings,
 * registers a horizontal-rule style and adds a footer and a title. It then lets each non-null
 * generator append its content to one section, with rules between them. ThePrinterSettings is
 * shared by page sizing, the setup dialog and printing, and accepting Page Setup rebuilds the
 * whole document. CalTable is a static helper that generators can call to add a small two-column
 * units table.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using MigraDoc.Rendering.Forms;
using MigraDoc.Rendering.Printing;
using MigraDoc.RtfRendering;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PrintDocument = System.Drawing.Printing.PrintDocument;
using PrinterSettings = System.Drawing.Printing.PrinterSettings;
using PrintRange = System.Drawing.Printing.PrintRange;
using BorderStyle = System.Windows.Forms.BorderStyle;

using QuadSensor_Configurator.Properties;

namespace QuadSensor_Configurator
{
    public class Report : Form
    {
        #region Public Constants
        /// <summary>
        /// Shared read-only colours: CalTable draws its borders in TableBorder and shades its
        /// header row with TableBlue.
        /// </summary>
        public static readonly MigraDocCore.DocumentObjectModel.Color TableBorder = new MigraDocCore.DocumentObjectModel.Color(81, 125, 192);
        public static readonly MigraDocCore.DocumentObjectModel.Color TableBlue = new MigraDocCore.DocumentObjectModel.Color(235, 240, 249);
        public static readonly MigraDocCore.DocumentObjectModel.Color TableGray = new MigraDocCore.DocumentObjectModel.Color(242, 242, 242);

        /// <summary>
        /// Input for CalTable: a units heading pair plus up to two from/to value pairs, each pair
        /// becoming one table row.
        /// </summary>
        public class CalData
        {
            public String FromUnits;
            public String ToUnits;
            public String From1;
            public String From2;
            public String To1;
            public String To2;

            /// <summary>
            /// True when FromUnits is empty, or both From values are empty, or both To values are
            /// empty; ToUnits is not checked. Example: From1="0" with To2="5" is not Invalid, yet
            /// neither row has both cells filled, so CalTable prints only the header.
            /// </summary>
            public Boolean Invalid =>
                String.IsNullOrEmpty(FromUnits) ||
                (String.IsNullOrEmpty(From1) && String.IsNullOrEmpty(From2)) ||
                (String.IsNullOrEmpty(To1) && String.IsNullOrEmpty(To2));
        }
        #endregion

        #region Interface
        /// <summary>
        /// Each implementation appends its own content to the section it is given, once per
        /// document build and in array order.
        /// </summary>
        public interface IReportGenerator { void ReportGenerator(Section sec); }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds nothing when cdat is Invalid. Otherwise it adds a header row of units, then row 1
        /// and row 2, each only when both its From and To are non-empty, and finally a spacing
        /// paragraph.
        /// </summary>
        public static void CalTable(Section section, CalData cdat)
        {
            if (cdat.Invalid) return;

            var table = section.AddTable();
            table.Borders.Color = TableBorder;
            table.Borders.Width = 0.25;
            // The outer left and right edges are drawn at 0.5, twice the 0.25 used for the inner
            // lines.
            table.Borders.Left.Width = 0.5;
            table.Borders.Right.Width = 0.5;
            table.Rows.LeftIndent = 0;

            var column = table.AddColumn("3cm");
            column.Format.Alignment = ParagraphAlignment.Left;

            column = table.AddColumn("3cm");
            column.Format.Alignment = ParagraphAlignment.Left;

            var row = table.AddRow();
            // Marks the units row as a heading row, so MigraDoc repeats it if the table breaks
            // across pages.
            row.HeadingFormat = true;
            row.Format.Alignment = ParagraphAlignment.Left;
            row.Format.Font.Bold = true;
            row.Shading.Color = TableBlue;
            row.Cells[0].AddParagraph(cdat.FromUnits); row.Cells[0].Format.Alignment = ParagraphAlignment.Left;
            row.Cells[1].AddParagraph(cdat.ToUnits); row.Cells[1].Format.Alignment = ParagraphAlignment.Left;

            if (!String.IsNullOrEmpty(cdat.From1) && !String.IsNullOrEmpty(cdat.To1))
            {
                row = table.AddRow();
                row.Cells[0].AddParagraph(cdat.From1);
                row.Cells[1].AddParagraph(cdat.To1);
            }

            if (!String.IsNullOrEmpty(cdat.From2) && !String.IsNullOrEmpty(cdat.To2))
            {
                row = table.AddRow();
                row.Cells[0].AddParagraph(cdat.From2);
                row.Cells[1].AddParagraph(cdat.To2);
            }

            // Trailing line break separates the table from whatever the caller adds next.
            var par = section.AddParagraph();
            par.AddLineBreak();
        }
        #endregion

        /// <summary>
        /// Run again on every CreateDocument, including each rebuild after Page Setup, so
        /// generators must tolerate repeated calls.
        /// </summary>
        private readonly IReportGenerator[] ReportGenerators;
        /// <summary>
        /// Single instance kept for the form's lifetime, so choices made in Page Setup carry over
        /// to later rebuilds and prints.
        /// </summary>
        private readonly PrinterSettings ThePrinterSettings = new PrinterSettings();
        /// <summary>
        /// Name of the paragraph style registered in CreateDocument; AddHR relies on it existing in
        /// the current document.
        /// </summary>
        private const string HR_Style = "HorizontalRule";

        #region Controls
        private System.ComponentModel.IContainer components;
        private Button bnClose;
        private DocumentPreview pagePreview;
        private Button bnFirst;
        private Button bnPrev;
        private Button bnNext;
        private Button bnLast;
        private Label statusBar;
        private Button bnZoomIn;
        private Button bnOriginalSize;
        private Button bnFullPage;
        private Button bnBestFit;
        private Button bnZoomOut;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exportToolStripMenuItem;
        private ToolStripMenuItem zoomToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem toolStripMenuItem3;
        private ToolStripMenuItem toolStripMenuItem4;
        private ToolStripMenuItem toolStripMenuItem5;
        private ToolStripMenuItem toolStripMenuItem6;
        private ToolStripMenuItem toolStripMenuItem7;
        private ToolStripMenuItem toolStripMenuItem10;
        private ToolStripMenuItem pDFToolStripMenuItem;
        private ToolStripMenuItem wordRTFToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem11;
        private ToolStripMenuItem toolStripMenuItem12;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem bestFitToolStripMenuItem;
        private ToolStripMenuItem fullPageToolStripMenuItem;
        private ToolStripMenuItem originalSizeToolStripMenuItem;
        private ToolStripMenuItem printerSetupToolStripMenuItem;
        private ToolStripMenuItem printPreviewToolStripMenuItem;
        private ToolStripMenuItem printToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem closeToolStripMenuItem;
        private SaveFileDialog savePDF;
        private SaveFileDialog saveRTF;
        private ToolTip toolTip1;
        #endregion

        /// <summary>
        /// InitializeComponent must run first because CreateDocument writes to pagePreview.
        /// ReportGenerators must be set before CreateDocument iterates it.
        /// </summary>
        public Report(IReportGenerator[] reportGenerators)
        {
            InitializeComponent();
            Icon = Resources.app;
            ReportGenerators = reportGenerators;
            CreateDocument();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Every percentage item in the Zoom menu shares menuZoomClick, which parses the item's
        /// Text. Those labels must therefore stay in the digits-plus-'%' form, with an optional
        /// '&amp;'.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Report));
            bnClose = new Button();
            pagePreview = new DocumentPreview();
            bnFirst = new Button();
            bnPrev = new Button();
            bnNext = new Button();
            bnLast = new Button();
            statusBar = new Label();
            bnZoomIn = new Button();
            bnOriginalSize = new Button();
            bnFullPage = new Button();
            bnBestFit = new Button();
            bnZoomOut = new Button();
            menuStrip1 = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem();
            printerSetupToolStripMenuItem = new ToolStripMenuItem();
            printPreviewToolStripMenuItem = new ToolStripMenuItem();
            printToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator2 = new ToolStripSeparator();
            closeToolStripMenuItem = new ToolStripMenuItem();
            zoomToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem2 = new ToolStripMenuItem();
            toolStripMenuItem3 = new ToolStripMenuItem();
            toolStripMenuItem4 = new ToolStripMenuItem();
            toolStripMenuItem5 = new ToolStripMenuItem();
            toolStripMenuItem11 = new ToolStripMenuItem();
            toolStripMenuItem6 = new ToolStripMenuItem();
            toolStripMenuItem7 = new ToolStripMenuItem();
            toolStripMenuItem12 = new ToolStripMenuItem();
            toolStripMenuItem10 = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            bestFitToolStripMenuItem = new ToolStripMenuItem();
            fullPageToolStripMenuItem = new ToolStripMenuItem();
            originalSizeToolStripMenuItem = new ToolStripMenuItem();
            exportToolStripMenuItem = new ToolStripMenuItem();
            pDFToolStripMenuItem = new ToolStripMenuItem();
            wordRTFToolStripMenuItem = new ToolStripMenuItem();
            savePDF = new SaveFileDialog();
            saveRTF = new SaveFileDialog();
            toolTip1 = new ToolTip(components);
            menuStrip1.SuspendLayout();
            SuspendLayout();
            //
            // bnClose
            //
            bnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bnClose.DialogResult = DialogResult.Cancel;
            bnClose.Location = new Point(525, 607);
            bnClose.Name = "bnClose";
            bnClose.Size = new Size(75, 23);
            bnClose.TabIndex = 12;
            bnClose.Text = "Close";
            bnClose.UseVisualStyleBackColor = true;
            //
            // pagePreview
            //
            pagePreview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pagePreview.BorderStyle = BorderStyle.Fixed3D;
            pagePreview.Ddl = null;
            pagePreview.DesktopColor = SystemColors.ControlDark;
            pagePreview.Document = null;
            pagePreview.Location = new Point(12, 27);
            pagePreview.Name = "pagePreview";
            pagePreview.Page = 0;
            pagePreview.PageColor = System.Drawing.Color.Snow;
            pagePreview.PageSize = new Size(595, 842);
            pagePreview.PrivateFonts = null;
            pagePreview.Size = new Size(588, 574);
            pagePreview.TabIndex = 1;
            pagePreview.Zoom = Zoom.FullPage;
            pagePreview.ZoomPercent = 48;
            pagePreview.SizeChanged += new EventHandler(pagePreview_SizeChanged);
            //
            // bnFirst
            //
            bnFirst.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            bnFirst.Image = Resources.DataContainer_MoveFirstHS;
            bnFirst.Location = new Point(12, 607);
            bnFirst.Name = "bnFirst";
            bnFirst.Size = new Size(30, 23);
            bnFirst.TabIndex = 2;
            toolTip1.SetToolTip(bnFirst, "First Page");
            bnFirst.UseVisualStyleBackColor = true;
            bnFirst.Click += new EventHandler(bnFirst_Click);
            //
            // bnPrev
            //
            bnPrev.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            bnPrev.Image = Resources.DataContainer_MovePreviousHS;
            bnPrev.Location = new Point(48, 607);
            bnPrev.Name = "bnPrev";
            bnPrev.Size = new Size(30, 23);
            bnPrev.TabIndex = 3;
            toolTip1.SetToolTip(bnPrev, "Previous Page");
            bnPrev.UseVisualStyleBackColor = true;
            bnPrev.Click += new EventHandler(bnPrev_Click);
            //
            // bnNext
            //
            bnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            bnNext.Image = Resources.DataContainer_MoveNextHS;
            bnNext.Location = new Point(84, 607);
            bnNext.Name = "bnNext";
            bnNext.Size = new Size(30, 23);
            bnNext.TabIndex = 4;
            toolTip1.SetToolTip(bnNext, "Next Page");
            bnNext.UseVisualStyleBackColor = true;
            bnNext.Click += new EventHandler(bnNext_Click);
            //
            // bnLast
            //
            bnLast.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            bnLast.Image = Resources.DataContainer_MoveLastHS;
            bnLast.Location = new Point(120, 607);
            bnLast.Name = "bnLast";
            bnLast.Size = new Size(30, 23);
            bnLast.TabIndex = 5;
            toolTip1.SetToolTip(bnLast, "Last Page");
            bnLast.UseVisualStyleBackColor = true;
            bnLast.Click += new EventHandler(bnLast_Click);
            //
            // statusBar
            //
            statusBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            statusBar.AutoSize = true;
            statusBar.Location = new Point(156, 612);
            statusBar.Name = "statusBar";
            statusBar.Size = new Size(61, 13);
            statusBar.TabIndex = 6;
            statusBar.Text = "<<Status>>";
            //
            // bnZoomIn
            //
            bnZoomIn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bnZoomIn.Image = (Image)resources.GetObject("bnZoomIn.Image");
            bnZoomIn.Location = new Point(489, 607);
            bnZoomIn.Name = "bnZoomIn";
            bnZoomIn.Size = new Size(30, 23);
            bnZoomIn.TabIndex = 11;
            toolTip1.SetToolTip(bnZoomIn, "Zoom In");
            bnZoomIn.UseVisualStyleBackColor = true;
            bnZoomIn.Click += new EventHandler(bnZoomIn_Click);
            //
            // bnOriginalSize
            //
            bnOriginalSize.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bnOriginalSize.Image = Resources.View1to1;
            bnOriginalSize.Location = new Point(417, 607);
            bnOriginalSize.Name = "bnOriginalSize";
            bnOriginalSize.Size = new Size(30, 23);
            bnOriginalSize.TabIndex = 9;
            toolTip1.SetToolTip(bnOriginalSize, "Original Size");
            bnOriginalSize.UseVisualStyleBackColor = true;
            bnOriginalSize.Click += new EventHandler(bnOriginalSize_Click);
            //
            // bnFullPage
            //
            bnFullPage.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bnFullPage.Image = Resources.ViewFullPage;
            bnFullPage.Location = new Point(381, 607);
            bnFullPage.Name = "bnFullPage";
            bnFullPage.Size = new Size(30, 23);
            bnFullPage.TabIndex = 8;
            toolTip1.SetToolTip(bnFullPage, "Full Page");
            bnFullPage.UseVisualStyleBackColor = true;
            bnFullPage.Click += new EventHandler(bnFullPage_Click);
            //
            // bnBestFit
            //
            bnBestFit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bnBestFit.Image = Resources.ViewBestFit;
            bnBestFit.Location = new Point(345, 607);
            bnBestFit.Name = "bnBestFit";
            bnBestFit.Size = new Size(30, 23);
            bnBestFit.TabIndex = 7;
            toolTip1.SetToolTip(bnBestFit, "Best Fit");
            bnBestFit.UseVisualStyleBackColor = true;
            bnBestFit.Click += new EventHandler(bnBestFit_Click);
            //
            // bnZoomOut
            //
            bnZoomOut.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            bnZoomOut.Image = (Image)resources.GetObject("bnZoomOut.Image");
            bnZoomOut.Location = new Point(453, 607);
            bnZoomOut.Name = "bnZoomOut";
            bnZoomOut.Size = new Size(30, 23);
            bnZoomOut.TabIndex = 10;
            toolTip1.SetToolTip(bnZoomOut, "Zoom Out");
            bnZoomOut.UseVisualStyleBackColor = true;
            bnZoomOut.Click += new EventHandler(bnZoomOut_Click);
            //
            // menuStrip1
            //
            menuStrip1.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, zoomToolStripMenuItem, exportToolStripMenuItem });
            menuStrip1.Location = new Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new Size(612, 24);
            menuStrip1.TabIndex = 0;
            menuStrip1.Text = "menuStrip1";
            //
            // fileToolStripMenuItem
            //
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { printerSetupToolStripMenuItem, printPreviewToolStripMenuItem, printToolStripMenuItem, toolStripSeparator2, closeToolStripMenuItem });
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new Size(37, 20);
            fileToolStripMenuItem.Text = "&File";
            //
            // printerSetupToolStripMenuItem
            //
            printerSetupToolStripMenuItem.Name = "printerSetupToolStripMenuItem";
            printerSetupToolStripMenuItem.Size = new Size(143, 22);
            printerSetupToolStripMenuItem.Text = "Page Set&up...";
            printerSetupToolStripMenuItem.Click += new EventHandler(printerSetupToolStripMenuItem_Click);
            //
            // printPreviewToolStripMenuItem
            //
            printPreviewToolStripMenuItem.Name = "printPreviewToolStripMenuItem";
            printPreviewToolStripMenuItem.Size = new Size(143, 22);
            printPreviewToolStripMenuItem.Text = "Print Pre&view";
            printPreviewToolStripMenuItem.Visible = false;
            printPreviewToolStripMenuItem.Click += new EventHandler(printPreviewToolStripMenuItem_Click);
            //
            // printToolStripMenuItem
            //
            printToolStripMenuItem.Name = "printToolStripMenuItem";
            printToolStripMenuItem.Size = new Size(143, 22);
            printToolStripMenuItem.Text = "&Print";
            printToolStripMenuItem.Click += new EventHandler(printToolStripMenuItem_Click);
            //
            // toolStripSeparator2
            //
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(140, 6);
            //
            // closeToolStripMenuItem
            //
            closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            closeToolStripMenuItem.Size = new Size(143, 22);
            closeToolStripMenuItem.Text = "Close";
            closeToolStripMenuItem.Click += new EventHandler(closeToolStripMenuItem_Click);
            //
            // zoomToolStripMenuItem
            //
            zoomToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { toolStripMenuItem2, toolStripMenuItem3, toolStripMenuItem4, toolStripMenuItem5, toolStripMenuItem11, toolStripMenuItem6, toolStripMenuItem7, toolStripMenuItem12, toolStripMenuItem10, toolStripSeparator1, bestFitToolStripMenuItem, fullPageToolStripMenuItem, originalSizeToolStripMenuItem });
            zoomToolStripMenuItem.Name = "zoomToolStripMenuItem";
            zoomToolStripMenuItem.Size = new Size(51, 20);
            zoomToolStripMenuItem.Text = "&Zoom";
            //
            // toolStripMenuItem2
            //
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new Size(139, 22);
            toolStripMenuItem2.Text = "800%";
            toolStripMenuItem2.Click += new EventHandler(menuZoomClick);
            //
            // toolStripMenuItem3
            //
            toolStripMenuItem3.Name = "toolStripMenuItem3";
            toolStripMenuItem3.Size = new Size(139, 22);
            toolStripMenuItem3.Text = "600%";
            toolStripMenuItem3.Click += new EventHandler(menuZoomClick);
            //
            // toolStripMenuItem4
            //
            toolStripMenuItem4.Name = "toolStripMenuItem4";
            toolStripMenuItem4.Size = new Size(139, 22);
            toolStripMenuItem4.Text = "400%";
            toolStripMenuItem4.Click += new EventHandler(menuZoomClick);
            //
            // toolStripMenuItem5
            //
            toolStripMenuItem5.Name = "toolStripMenuItem5";
            toolStripMenuItem5.Size = new Size(139, 22);
            toolStripMenuItem5.Text = "200%";
            toolStripMenuItem5.Click += new EventHandler(menuZoomClick);
            //
            // toolStripMenuItem11
            //
            toolStripMenuItem11.Name = "toolStripMenuItem11";
            toolStripMenuItem11.Size = new Size(139, 22);
            toolStripMenuItem11.Text = "150%";
            toolStripMenuItem11.Click += new EventHandler(menuZoomClick);
            //
            // toolStripMenuItem6
            //
            toolStripMenuItem6.Name = "toolStripMenuItem6";
            toolStripMenuItem6.Size = new Size(139, 22);
            toolStripMenuItem6.Text = "&100%";
            toolStripMenuItem6.Click += new EventHandler(menuZoomClick);
            //
            // toolStripMenuItem7
            //
            toolStripMenuItem7.Name = "toolStripMenuItem7";
            toolStripMenuItem7.Size = new Size(139, 22);
            toolStripMenuItem7.Text = "80%";
            toolStripMenuItem7.Click += new EventHandler(menuZoomClick);
            //
            // toolStripMenuItem12
            //
            toolStripMenuItem12.Name = "toolStripMenuItem12";
            toolStripMenuItem12.Size = new Size(139, 22);
            toolStripMenuItem12.Text = "50%";
            toolStripMenuItem12.Click += new EventHandler(menuZoomClick);
            //
            // toolStripMenuItem10
            //
            toolStripMenuItem10.Name = "toolStripMenuItem10";
            toolStripMenuItem10.Size = new Size(139, 22);
            toolStripMenuItem10.Text = "25%";
            toolStripMenuItem10.Click += new EventHandler(menuZoomClick);
            //
            // toolStripSeparator1
            //
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(136, 6);
            //
            // bestFitToolStripMenuItem
            //
            bestFitToolStripMenuItem.Name = "bestFitToolStripMenuItem";
            bestFitToolStripMenuItem.Size = new Size(139, 22);
            bestFitToolStripMenuItem.Text = "&Best Fit";
            bestFitToolStripMenuItem.Click += new EventHandler(bestFitToolStripMenuItem_Click);
            //
            // fullPageToolStripMenuItem
            //
            fullPageToolStripMenuItem.Name = "fullPageToolStripMenuItem";
            fullPageToolStripMenuItem.Size = new Size(139, 22);
            fullPageToolStripMenuItem.Text = "&Full Page";
            fullPageToolStripMenuItem.Click += new EventHandler(fullPageToolStripMenuItem_Click);
            //
            // originalSizeToolStripMenuItem
            //
            originalSizeToolStripMenuItem.Name = "originalSizeToolStripMenuItem";
            originalSizeToolStripMenuItem.Size = new Size(139, 22);
            originalSizeToolStripMenuItem.Text = "&Original Size";
            originalSizeToolStripMenuItem.Click += new EventHandler(originalSizeToolStripMenuItem_Click);
            //
            // exportToolStripMenuItem
            //
            exportToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { pDFToolStripMenuItem, wordRTFToolStripMenuItem });
            exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            exportToolStripMenuItem.Size = new Size(52, 20);
            exportToolStripMenuItem.Text = "&Export";
            //
            // pDFToolStripMenuItem
            //
            pDFToolStripMenuItem.Name = "pDFToolStripMenuItem";
            pDFToolStripMenuItem.Size = new Size(128, 22);
            pDFToolStripMenuItem.Text = "&PDF";
            pDFToolStripMenuItem.Click += new EventHandler(PDFToolStripMenuItem_Click);
            //
            // wordRTFToolStripMenuItem
            //
            wordRTFToolStripMenuItem.Name = "wordRTFToolStripMenuItem";
            wordRTFToolStripMenuItem.Size = new Size(128, 22);
            wordRTFToolStripMenuItem.Text = "&Word/RTF";
            wordRTFToolStripMenuItem.Click += new EventHandler(wordRTFToolStripMenuItem_Click);
            //
            // savePDF
            //
            savePDF.DefaultExt = "pdf";
            savePDF.Filter = "PDF Files (*.pdf)|*.pdf";
            //
            // saveRTF
            //
            saveRTF.DefaultExt = "rtf";
            saveRTF.Filter = "RTF Files (*.rtf)|*.rtf";
            //
            // Report
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = bnClose;
            ClientSize = new Size(612, 642);
            Controls.Add(bnZoomOut);
            Controls.Add(bnZoomIn);
            Controls.Add(bnOriginalSize);
            Controls.Add(bnFullPage);
            Controls.Add(bnBestFit);
            Controls.Add(statusBar);
            Controls.Add(bnLast);
            Controls.Add(bnNext);
            Controls.Add(bnPrev);
            Controls.Add(bnFirst);
            Controls.Add(pagePreview);
            Controls.Add(bnClose);
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;
            MinimumSize = new Size(588, 386);
            Name = "Report";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Report";
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        /// <summary>
        /// Uses local time when the document is built, so a rebuild after Page Setup also refreshes
        /// the footer timestamp.
        /// </summary>
        private static string ReportGenerationTime() { var dAndT = DateTime.Now; return "Report generated " + dAndT.ToLongDateString() + " " + dAndT.ToShortTimeString(); }

        /// <summary>
        /// Builds a fresh Document each time and replaces the one in the preview; nothing is
        /// carried over from a previous build except the printer settings.
        /// </summary>
        private void CreateDocument()
        {
            var document = new Document();

            // Attention: MigraDoc has some problems with WYSIWYG, especially regarding the MarginLeft/MarginRight properties.
            var pageSetup = document.DefaultPageSetup.Clone();      // Note that these values are taken from the
            var psettings = ThePrinterSettings.DefaultPageSettings; // printer only when creating a new report.
            var paper_size = ThePrinterSettings.DefaultPageSettings.PaperSize;
            // PaperSize is in hundredths of an inch, and landscape swaps the sides. Example: an
            // 850 x 1100 paper gives 8.5 x 11 inches in portrait and 11 x 8.5 inches in landscape.
            pageSetup.PageWidth = Unit.FromInch(0.01 * (psettings.Landscape ? paper_size.Height : paper_size.Width));
            pageSetup.PageHeight = Unit.FromInch(0.01 * (psettings.Landscape ? paper_size.Width : paper_size.Height));

            // Set preview size:
            pagePreview.PageSize = new Size((Int32)(pageSetup.PageWidth.Inch * 100), (Int32)(pageSetup.PageHeight.Inch * 100));

            document.Info.Title = Program.AppName + " Report";

            // Set Styles
            var style = document.AddStyle(HR_Style, "Normal");
            // An HR-style paragraph has only a 1pt top border and no spacing, so an otherwise
            // empty paragraph shows as a thin line.
            var border = new Border { Width = "1pt", Color = Colors.DarkGray };
            style.ParagraphFormat.Borders.Top = border;
            style.ParagraphFormat.LineSpacing = 0;
            style.ParagraphFormat.SpaceBefore = 0;
            
            // One section holds everything; generators add to it directly, and the footer belongs
            // to this section.
            var section = document.AddSection();
            section.PageSetup = pageSetup;

            // Add footer with generation time
            var par = section.Footers.Primary.AddParagraph();
            par.AddText(ReportGenerationTime());
            par.Format.Font.Size = 9;
            par.Format.Alignment = ParagraphAlignment.Center;

            // Add Title
            par = section.AddParagraph();
            var ft = par.AddFormattedText(TextFormat.Bold);
            ft.Font.Size = 14;
            ft.AddText("Quad MF isoPod Configuration and Calibration Report");
            par.AddLineBreak();

            // Add report sections
            foreach (var rg in ReportGenerators)
            {
                // Null entries are skipped. Each non-null generator is preceded by a rule and one
                // more rule follows the loop, so k generators give k+1 rules.
                if (rg != null)
                {
                    AddHR(section);
                    rg.ReportGenerator(section);
                }
            }
            AddHR(section);

            // Set document size:
            pagePreview.Document = document;
            // Applies best fit once the document is attached, which also fills in the status text.
            bnBestFit_Click(null, null);
        }

        #region Document Page Handlers
        /// <summary>
        /// Reads page, page count and zoom back from the preview, so it shows whatever the preview
        /// settled on after a change.
        /// </summary>
        private void UpdateStatusBar()
        {
            String status = String.Format("Page {0} of {1} - Zoom: {2}%",
                pagePreview.Page, pagePreview.PageCount, pagePreview.ZoomPercent);
            statusBar.Text = status;
        }

        private void bnFirst_Click(object sender, EventArgs e)
        {
            pagePreview.FirstPage();
            UpdateStatusBar();
        }

        private void bnPrev_Click(object sender, EventArgs e)
        {
            pagePreview.PrevPage();
            UpdateStatusBar();
        }

        private void bnNext_Click(object sender, EventArgs e)
        {
            pagePreview.NextPage();
            UpdateStatusBar();
        }

        private void bnLast_Click(object sender, EventArgs e)
        {
            pagePreview.LastPage();
            UpdateStatusBar();
        }

        private void bnBestFit_Click(object sender, EventArgs e)
        {
            pagePreview.Zoom = Zoom.BestFit;
            UpdateStatusBar();
        }

        private void bnFullPage_Click(object sender, EventArgs e)
        {
            pagePreview.Zoom = Zoom.FullPage;
            UpdateStatusBar();
        }

        private void bnOriginalSize_Click(object sender, EventArgs e)
        {
            pagePreview.Zoom = Zoom.OriginalSize;
            UpdateStatusBar();
        }

        private void bnZoomIn_Click(object sender, EventArgs e)
        {
            // Zooms in by dividing by 0.8, about 25% larger, with the fraction dropped by the
            // Int32 cast.
            pagePreview.ZoomPercent = (Int32)(pagePreview.ZoomPercent / 0.8);
            UpdateStatusBar();
        }

        private void bnZoomOut_Click(object sender, EventArgs e)
        {
            // Zooms out by multiplying by 0.8, truncated: 100 becomes 80.
            pagePreview.ZoomPercent = (Int32)(pagePreview.ZoomPercent * 0.8);
            UpdateStatusBar();
        }
        #endregion

        #region File Handlers
        /// <summary>
        /// Edits ThePrinterSettings in place. Cancel returns without touching the document; OK
        /// rebuilds it so a new paper size or orientation takes effect. AllowSelection enables the
        /// Selection range that the print handler treats as the current page.
        /// </summary>
        private void printerSetupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var printDialog = new PrintDialog())
            {
                printDialog.PrinterSettings = ThePrinterSettings;
                printDialog.AllowSelection = true;
                printDialog.AllowSomePages = true;
                if (printDialog.ShowDialog() != DialogResult.OK)
                    return;
            }
            CreateDocument();
        }

        /// <summary>
        /// Previews the preview's renderer through a standard print-preview dialog; the menu item
        /// is hidden by the designer settings.
        /// </summary>
        private void printPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var printPreviewDialog = new PrintPreviewDialog())
            {
                printPreviewDialog.Text = Program.AppName + " Print Preview";
                printPreviewDialog.MinimizeBox = false;
                printPreviewDialog.MaximizeBox = false;

                var renderer = pagePreview.Renderer;
                var printDocument = new MigraDocPrintDocument();
                printDocument.PrinterSettings = ThePrinterSettings;
                printDocument.Renderer = renderer;
                printPreviewDialog.Document = printDocument;
                printPreviewDialog.ShowDialog();
            }
        }

        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Prints nothing while the preview has no renderer.
            var renderer = pagePreview.Renderer;
            if (renderer != null)
            {
                var printDocument = new MigraDocPrintDocument();
                printDocument.PrinterSettings = ThePrinterSettings;
                // With the Selection range chosen, only the page currently shown in the preview is
                // printed.
                if (ThePrinterSettings.PrintRange == PrintRange.Selection)
                    printDocument.SelectedPage = pagePreview.Page;
                printDocument.Renderer = renderer;
                printDocument.Print();
            }
        }
        #endregion

        #region Export Handlers
        private void PDFToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clears the name so the dialog opens empty each time.
            savePDF.FileName = "";
            if (savePDF.ShowDialog() != DialogResult.OK)
                return;

            // Reuses the preview's renderer and document. The document is unbound from the
            // renderer after rendering and before saving.
            var pdfRenderer = new PdfDocumentRenderer { DocumentRenderer = pagePreview.Renderer, Document = pagePreview.Document };
            pdfRenderer.RenderDocument();
            pagePreview.Document.BindToRenderer(null);
            pdfRenderer.Save(savePDF.FileName);

            // Opening the saved file is best-effort; any failure is swallowed and the saved file
            // stays.
            try { Process.Start(savePDF.FileName); }
            catch { }
        }

        private void wordRTFToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clears the name so the dialog opens empty each time.
            saveRTF.FileName = "";
            if (saveRTF.ShowDialog() != DialogResult.OK)
                return;

            var rtf_renderer = new RtfDocumentRenderer();
            // Renders the preview's current document straight to the chosen file.
            rtf_renderer.Render(pagePreview.Document, saveRTF.FileName, null);

            // Opening the saved file is best-effort; any failure is swallowed and the saved file
            // stays.
            try { Process.Start(saveRTF.FileName); }
            catch { }
        }
        #endregion

        #region Zoom Menu Handlers
        private void menuZoomClick(object sender, EventArgs e)
        {
            // Example: "&100%" loses its last character to give "&100", then its mnemonic marker
            // to give "100", which parses to 100.
            var zoom = ((ToolStripDropDownItem)sender).Text;
            zoom = zoom.Substring(0, zoom.Length - 1);  // Skip the '%'
            zoom = zoom.Replace("&", "");                // Skip the mnemonic marker
            pagePreview.ZoomPercent = Int32.Parse(zoom); // Throws if bad
            UpdateStatusBar();
        }

        /// <summary>
        /// The menu entries reuse the button handlers, which ignore their sender and arguments, so
        /// nulls are passed.
        /// </summary>
        private void bestFitToolStripMenuItem_Click(object sender, EventArgs e)
        { bnBestFit_Click(null, null); }

        private void fullPageToolStripMenuItem_Click(object sender, EventArgs e)
        { bnFullPage_Click(null, null); }

        private void originalSizeToolStripMenuItem_Click(object sender, EventArgs e)
        { bnOriginalSize_Click(null, null); }
        #endregion

        #region Global Handlers
        private void pagePreview_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the status text in step with the preview after the window or control is
            // resized.
            UpdateStatusBar();
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Helper
        private static void AddHR(Section sec)
        {
            // First paragraph adds blank space; the second takes HR_Style, whose top border draws
            // the rule, and its line break gives it height.
            var par = sec.AddParagraph();   // Extra space before HR looks better....
            par.AddLineBreak();
            par = sec.AddParagraph();
            par.Style = HR_Style;
            par.AddLineBreak();
        }
        #endregion
    }
}
