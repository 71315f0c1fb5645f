// Stand-in for QuestPDF (not served here): only the fluent members the program calls. Layout is
// not rebuilt; every text is written, in document order, as its own line of a real PDF in the
// standard Helvetica fonts, with the page size, margin and font sizes that the calls give.
using System.Globalization;
using System.Text;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    public static class Settings
    {
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community, Professional, Enterprise }

    public enum Unit { Point, Centimetre, Millimetre, Inch }

    public interface IContainer
    {
        Fluent.DocumentModel Model { get; }
    }

    public interface IDocumentContainer : IContainer { }

    public class TextStyle
    {
        internal float Size = 12;
    }
}

namespace QuestPDF.Helpers
{
    public record PageSize(float Width, float Height);

    public static class PageSizes
    {
        public static readonly PageSize A4 = new(595.4f, 842f);
    }

    public static class Colors
    {
        public const string White = "#FFFFFF";

        public static class Blue { public const string Medium = "#2196F3"; }
        public static class Red { public const string Medium = "#F44336"; }
        public static class Grey
        {
            public const string Lighten2 = "#E0E0E0";
            public const string Lighten3 = "#EEEEEE";
            public const string Lighten4 = "#F5F5F5";
        }
    }
}

namespace QuestPDF.Fluent
{
    public class DocumentModel : IDocumentContainer
    {
        internal readonly List<TextBlockDescriptor> Lines = new();
        internal PageSize Size = PageSizes.A4;
        internal float Margin;
        internal TextStyle DefaultStyle = new();
        public DocumentModel Model => this;
    }

    public class Document
    {
        private readonly DocumentModel _model = new();

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document._model);
            return document;
        }

        public byte[] GeneratePdf() => PdfWriter.Write(_model);
    }

    public class TextBlockDescriptor
    {
        internal string Text = "";
        internal float Size;
        internal bool Bold;

        public TextBlockDescriptor FontSize(float value) { Size = value; return this; }
        public TextBlockDescriptor SemiBold() { Bold = true; return this; }
        /// <summary>
        /// Italic and FontColor return the descriptor unchanged, so the PDF text is never italic or
        /// coloured. QuestPDF applies both.
        /// </summary>
        public TextBlockDescriptor Italic() => this;
        public TextBlockDescriptor FontColor(string color) => this;
    }

    public class PageDescriptor
    {
        private readonly DocumentModel _model;
        internal PageDescriptor(DocumentModel model) => _model = model;

        public void Size(PageSize size) => _model.Size = size;
        public void Margin(float value, Unit unit = Unit.Point) => _model.Margin = Units.ToPoints(value, unit);
        /// <summary>
        /// PageColor ignores its colour; QuestPDF paints the page background with it.
        /// </summary>
        public void PageColor(string color) { }
        public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => _model.DefaultStyle = style(new TextStyle());
        public IContainer Header() => _model;
        public IContainer Content() => _model;
    }

    public class ColumnDescriptor
    {
        private readonly DocumentModel _model;
        internal ColumnDescriptor(DocumentModel model) => _model = model;
        /// <summary>
        /// Spacing is ignored here. Rows, columns and table cells all add their texts one below
        /// another, whereas QuestPDF places row items and table cells side by side.
        /// </summary>
        public void Spacing(float value) { }
        public IContainer Item() => _model;
    }

    public class RowDescriptor
    {
        private readonly DocumentModel _model;
        internal RowDescriptor(DocumentModel model) => _model = model;
        public IContainer RelativeItem() => _model;
    }

    public class TableColumnsDefinitionDescriptor
    {
        /// <summary>
        /// Column widths are accepted and dropped, so table layout takes no part in the output.
        /// </summary>
        public void RelativeColumn(float size = 1) { }
        public void ConstantColumn(float width) { }
    }

    public class TableCellDescriptor
    {
        private readonly DocumentModel _model;
        internal TableCellDescriptor(DocumentModel model) => _model = model;
        public IContainer Cell() => _model;
    }

    public class TableDescriptor : TableCellDescriptor
    {
        private readonly DocumentModel _model;
        internal TableDescriptor(DocumentModel model) : base(model) => _model = model;
        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor());
        public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(_model));
    }

    public static class FluentExtensions
    {
        public static void Page(this IDocumentContainer container, Action<PageDescriptor> handler) => handler(new PageDescriptor(container.Model));
        public static TextStyle FontSize(this TextStyle style, float value) { style.Size = value; return style; }
        /// <summary>
        /// FontFamily ignores the family, and text is always set in Helvetica or Helvetica-Bold.
        /// QuestPDF switches to the named font.
        /// </summary>
        public static TextStyle FontFamily(this TextStyle style, string family) => style;

        public static TextBlockDescriptor Text(this IContainer container, string text)
        {
            var line = new TextBlockDescriptor { Text = text, Size = container.Model.DefaultStyle.Size };
            container.Model.Lines.Add(line);
            return line;
        }

        public static void Row(this IContainer container, Action<RowDescriptor> handler) => handler(new RowDescriptor(container.Model));
        public static void Column(this IContainer container, Action<ColumnDescriptor> handler) => handler(new ColumnDescriptor(container.Model));
        public static void Table(this IContainer container, Action<TableDescriptor> handler) => handler(new TableDescriptor(container.Model));
        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);
        /// <summary>
        /// Padding, borders, background and alignment all return the same container and change
        /// nothing in the output. QuestPDF lays each of them out.
        /// </summary>
        public static IContainer Padding(this IContainer container, float value) => container;
        public static IContainer PaddingVertical(this IContainer container, float value, Unit unit = Unit.Point) => container;
        public static IContainer PaddingTop(this IContainer container, float value) => container;
        public static IContainer PaddingBottom(this IContainer container, float value) => container;
        public static IContainer Border(this IContainer container, float value) => container;
        public static IContainer BorderBottom(this IContainer container, float value) => container;
        public static IContainer BorderColor(this IContainer container, string color) => container;
        public static IContainer Background(this IContainer container, string color) => container;
        public static IContainer AlignCenter(this IContainer container) => container;
        public static IContainer AlignMiddle(this IContainer container) => container;
    }

    internal static class Units
    {
        public static float ToPoints(float value, Unit unit) => unit switch
        {
            Unit.Centimetre => value * 72f / 2.54f,
            Unit.Millimetre => value * 72f / 25.4f,
            Unit.Inch => value * 72f,
            _ => value
        };
    }

    internal static class PdfWriter
    {
        public static byte[] Write(DocumentModel model)
        {
            var pages = new List<StringBuilder>();
            StringBuilder? page = null;
            float y = 0;
            foreach (var line in model.Lines)
            {
                var leading = line.Size * 1.4f;
                if (page == null || y - leading < model.Margin)
                {
                    page = new StringBuilder();
                    pages.Add(page);
                    y = model.Size.Height - model.Margin;
                }
                y -= leading;
                page.Append(FormattableString.Invariant(
                    $"BT /{(line.Bold ? "F2" : "F1")} {line.Size} Tf {model.Margin} {y} Td ({Escape(line.Text)}) Tj ET\n"));
            }
            if (pages.Count == 0) pages.Add(new StringBuilder());

            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((_, i) => $"{5 + 2 * i} 0 R")) + $"] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"
            };
            for (var i = 0; i < pages.Count; i++)
            {
                var content = pages[i].ToString();
                objects.Add(FormattableString.Invariant(
                    $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {model.Size.Width} {model.Size.Height}] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {6 + 2 * i} 0 R >>"));
                objects.Add($"<< /Length {Latin1.GetByteCount(content)} >>\nstream\n{content}endstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Latin1.GetBytes(pdf.ToString());
        }

        private static readonly Encoding Latin1 = Encoding.Latin1;

        private static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                if (c is '(' or ')' or '\\') sb.Append('\\');
                sb.Append(c < 256 ? c : '?');
            }
            return sb.ToString();
        }
    }
}
