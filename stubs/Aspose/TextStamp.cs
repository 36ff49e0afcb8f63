/*
 * Stand-in for Aspose.PDF's text stamp and fonts (see Document.cs): PDFsharp draws the text. Where
 * PDFsharp finds no font of the asked name (it looks in Windows's fonts on Windows), a font file
 * that this machine has is used.
 */
using Aspose.Pdf.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Aspose.Pdf
{
    /// <summary>
    /// Only the alignments that the program uses.
    /// </summary>
    public enum HorizontalAlignment
    {
        Center
    }

    public enum VerticalAlignment
    {
        Top
    }

    public class Color
    {
        private Color(XColor value)
        {
            Value = value;
        }

        public static Color Black { get; } = new Color(XColors.Black);

        internal XColor Value { get; }
    }

    public class TextState
    {
        public Font Font { get; set; }
        public double FontSize { get; set; } = 12;
        public FontStyles FontStyle { get; set; }
        public Color ForegroundColor { get; set; } = Color.Black;
    }

    public class TextStamp
    {
        static TextStamp()
        {
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            GlobalFontSettings.FallbackFontResolver = new MachineFontResolver();
        }

        private readonly string _value;

        public TextStamp(string value)
        {
            _value = value;
        }

        public TextState TextState { get; } = new TextState();
        public double RotateAngle { get; set; }
        public double Opacity { get; set; } = 1;
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public double TopMargin { get; set; }

        /// <summary>
        /// Draws the text centred across the page with its top TopMargin below the page's top edge,
        /// turned about its centre by RotateAngle (counter-clockwise, as PDF angles turn).
        /// </summary>
        internal void Draw(PdfPage page)
        {
            using XGraphics graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            XFont font = new XFont(TextState.Font.FontName, TextState.FontSize,
                TextState.FontStyle.HasFlag(FontStyles.Bold) ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            XSize size = graphics.MeasureString(_value, font);
            XPoint centre = new XPoint(graphics.PageSize.Width / 2, TopMargin + size.Height / 2);

            graphics.RotateAtTransform(-RotateAngle, centre);
            graphics.DrawString(_value, font,
                new XSolidBrush(XColor.FromArgb((int)(Opacity * 255), TextState.ForegroundColor.Value)),
                centre, XStringFormats.Center);
        }
    }

    /// <summary>
    /// Picks a TrueType file from this machine's font folders, bold or not as asked.
    /// </summary>
    internal class MachineFontResolver : IFontResolver
    {
        private static readonly string[] FontFiles =
            new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts" }
                .Where(folder => folder != "" && Directory.Exists(folder))
                .SelectMany(folder => Directory.GetFiles(folder, "*.ttf", SearchOption.AllDirectories))
                .OrderBy(file => file, StringComparer.Ordinal)
                .ToArray();

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string file = FontFiles.FirstOrDefault(f => Path.GetFileName(f).Contains("Bold") == bold)
                ?? FontFiles.FirstOrDefault();

            return file == null ? null : new FontResolverInfo(file);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }
    }
}

namespace Aspose.Pdf.Text
{
    [Flags]
    public enum FontStyles
    {
        Regular = 0,
        Bold = 1
    }

    public class Font
    {
        internal Font(string fontName)
        {
            FontName = fontName;
        }

        public string FontName { get; }
    }

    public static class FontRepository
    {
        /// <summary>
        /// Names the font; PDFsharp finds it, or a stand-in for it, when the text is drawn.
        /// </summary>
        public static Font FindFont(string fontName)
        {
            return new Font(fontName);
        }
    }
}
