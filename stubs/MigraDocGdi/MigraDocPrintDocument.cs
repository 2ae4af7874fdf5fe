// Stand-in for MigraDoc's MigraDocPrintDocument (GDI build, not served): prints one blank sheet per laid-out page.
using MigraDocCore.Rendering;
using System.Drawing.Printing;

namespace MigraDoc.Rendering.Printing
{
    public class MigraDocPrintDocument : PrintDocument
    {
        private int page;

        public DocumentRenderer Renderer { get; set; }

        // The one page to print; all pages when 0.
        public int SelectedPage { get; set; }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            page = SelectedPage > 0 ? SelectedPage : 1;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            int last = SelectedPage > 0 ? SelectedPage : Renderer?.FormattedDocument.PageCount ?? 1;
            e.HasMorePages = ++page <= last;
        }
    }
}
