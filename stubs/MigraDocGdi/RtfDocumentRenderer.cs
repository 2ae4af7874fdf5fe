// Stand-in for MigraDoc's RtfDocumentRenderer (GDI build, not served): writes a MigraDocCore document as plain RTF.
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using System;
using System.IO;
using System.Text;

namespace MigraDoc.RtfRendering
{
    public class RtfDocumentRenderer
    {
        private Document doc;
        private StringBuilder rtf;

        // Images are not written, so workingDirectory (where they are looked for) is not needed.
        public void Render(Document document, string fileName, string workingDirectory)
        {
            doc = document;
            var normal = document.Styles["Normal"].Font;
            rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 ");
            Text(normal.Name);
            rtf.Append(";}}\\fs").Append(HalfPoints(normal.Size, 10)).Append('\n');
            foreach (Section section in document.Sections)
            {
                if (section != document.Sections.First) rtf.Append(@"\sect");
                var ps = section.PageSetup.PageWidth.IsEmpty ? document.DefaultPageSetup : section.PageSetup;
                rtf.AppendFormat(@"\sectd\pgwsxn{0}\pghsxn{1}\marglsxn{2}\margrsxn{3}\margtsxn{4}\margbsxn{5}",
                    Twips(ps.PageWidth), Twips(ps.PageHeight), Twips(ps.LeftMargin), Twips(ps.RightMargin), Twips(ps.TopMargin), Twips(ps.BottomMargin));
                // Only the primary footer is written, and no header or first-page or even-page
                // footer is, though MigraDoc's RTF renderer writes them.
                if (section.Footers.HasHeaderFooter(HeaderFooterIndex.Primary))     // else the previous one goes on
                {
                    rtf.Append(@"{\footer ");
                    Elements(section.Footers.Primary.Elements);
                    rtf.Append("}\n");
                }
                Elements(section.Elements);
            }
            rtf.Append('}');
            File.WriteAllText(fileName, rtf.ToString(), Encoding.ASCII);
        }

        private static int Twips(Unit u) => (int)Math.Round(u.Point * 20);

        private static int HalfPoints(Unit u, double orElse) => (int)Math.Round((u.IsEmpty ? orElse : u.Point) * 2);

        /// <summary>
        /// Anything but a paragraph or a table is skipped here, such as an image, text frame, chart
        /// or page break, whereas MigraDoc's RTF renderer writes these.
        /// </summary>
        private void Elements(DocumentElements elements)
        {
            foreach (DocumentObject obj in elements)
            {
                if (obj is Paragraph p)
                {
                    Paragraph(p, null);
                    rtf.Append(@"\par").Append('\n');
                }
                else if (obj is Table t)
                    Table(t);
            }
        }

        // A paragraph, without its ending; cell is the table cell it sits in, whose cell, row and column formats it inherits.
        private void Paragraph(Paragraph p, Cell cell)
        {
            var style = string.IsNullOrEmpty(p.Style) ? null : doc.Styles[p.Style]?.ParagraphFormat;
            var formats = new[] { p.Format, cell?.Format, cell?.Row.Format, cell?.Column.Format, style };
            // Only alignment, bold and font size are carried over, and italic, underline, colour,
            // font name, indents and spacing are dropped, unlike MigraDoc's RTF renderer.
            ParagraphAlignment? align = null;
            bool bold = false;
            var size = Unit.Empty;
            foreach (var f in formats)
            {
                if (f == null) continue;
                if (align == null && !f.IsNull("Alignment")) align = f.Alignment;
                bold |= f.Font.Bold;
                if (size.IsEmpty) size = f.Font.Size;
            }
            rtf.Append(@"\pard");
            if (cell != null) rtf.Append(@"\intbl");
            rtf.Append(align == ParagraphAlignment.Center ? @"\qc" : align == ParagraphAlignment.Right ? @"\qr" : align == ParagraphAlignment.Justify ? @"\qj" : @"\ql");
            if (style != null && !style.Borders.IsNull("Top") && style.Borders.Top.Width.Point > 0)
                rtf.Append(@"\brdrt\brdrs\brdrw").Append(Twips(style.Borders.Top.Width));
            rtf.Append(@"\plain\fs").Append(HalfPoints(size, doc.Styles["Normal"].Font.Size.Point));
            if (bold) rtf.Append(@"\b");
            rtf.Append(' ');
            Inline(p.Elements, p.Elements.LastObject as Character);
        }

        // A line break ending the paragraph (last) adds no empty line in MigraDoc's layout, as it would in RTF: it is left out.
        private void Inline(ParagraphElements elements, Character last)
        {
            foreach (DocumentObject obj in elements)
            {
                if (obj is Text t)
                    Text(t.Content);
                else if (obj is Character c)
                    Character(c, c == last && c.SymbolName == SymbolName.LineBreak ? 1 : 0);
                else if (obj is FormattedText ft)
                {
                    rtf.Append('{');
                    if (ft.Bold) rtf.Append(@"\b");
                    if (!ft.Font.Size.IsEmpty) rtf.Append(@"\fs").Append(HalfPoints(ft.Font.Size, 0));
                    rtf.Append(' ');
                    Inline(ft.Elements, null);
                    rtf.Append('}');
                }
            }
        }

        private void Character(Character c, int leaveOut)
        {
            string s;
            switch (c.SymbolName)       // Em4 and HardBlank have the values of EmQuarter and NonBreakableBlank
            {
                case SymbolName.LineBreak: s = @"\line "; break;
                case SymbolName.ParaBreak: s = @"\par "; break;
                case SymbolName.Tab: s = @"\tab "; break;
                case SymbolName.NonBreakableBlank: s = @"\~"; break;
                case SymbolName.Blank: case SymbolName.En: case SymbolName.Em: case SymbolName.EmQuarter: s = " "; break;
                case SymbolName.Euro: s = @"\u8364?"; break;
                case SymbolName.Copyright: s = @"\u169?"; break;
                case SymbolName.Trademark: s = @"\u8482?"; break;
                case SymbolName.RegisteredTrademark: s = @"\u174?"; break;
                case SymbolName.Bullet: s = @"\u8226?"; break;
                case SymbolName.Not: s = @"\u172?"; break;
                case SymbolName.EmDash: s = @"\u8212?"; break;
                case SymbolName.EnDash: s = @"\u8211?"; break;
                default: s = null; break;
            }
            for (int i = leaveOut; i < Math.Max(c.Count, 1); i++)
            {
                if (s != null) rtf.Append(s);
                else Text(c.Char.ToString());
            }
        }

        private void Text(string text)
        {
            foreach (char ch in text ?? "")
            {
                if (ch == '\\' || ch == '{' || ch == '}') rtf.Append('\\').Append(ch);
                else if (ch == '\n') rtf.Append(@"\line ");
                else if (ch == '\t') rtf.Append(@"\tab ");
                else if (ch < 128) rtf.Append(ch);
                else rtf.Append(@"\u").Append((short)ch).Append('?');
            }
        }

        private void Table(Table table)
        {
            foreach (Row row in table.Rows)
            {
                int right = Twips(table.Rows.LeftIndent);
                rtf.Append(@"\trowd\trgaph108\trleft").Append(right).Append(row.HeadingFormat ? @"\trhdr" : "");
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    var width = table.Columns[i].Width;
                    right += width.IsEmpty ? 1440 : Twips(width);
                    // Every cell gets a single-line border on all four sides whatever the table's
                    // Borders say, and merged cells are not handled, while MigraDoc's RTF renderer
                    // follows the model's borders and merges.
                    rtf.Append(@"\clbrdrt\brdrs\clbrdrl\brdrs\clbrdrb\brdrs\clbrdrr\brdrs\cellx").Append(right);
                }
                rtf.Append('\n');
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    var cell = row.Cells[i];
                    bool empty = true;
                    foreach (DocumentObject obj in cell.Elements)
                    {
                        if (obj is Paragraph p)
                        {
                            if (!empty) rtf.Append(@"\par");
                            Paragraph(p, cell);
                            empty = false;
                        }
                    }
                    rtf.Append(empty ? @"\pard\intbl\cell" : @"\cell").Append('\n');
                }
                rtf.Append(@"\row").Append('\n');
            }
            rtf.Append(@"\pard").Append('\n');
        }
    }
}
