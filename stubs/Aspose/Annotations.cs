/*
 * Stand-in for Aspose.PDF's page annotations (see Document.cs): only the file attachment type is
 * told apart, as the program asks for no other.
 */
using PdfSharp.Pdf.Annotations;

namespace Aspose.Pdf.Annotations
{
    public enum AnnotationType
    {
        Other,
        FileAttachment
    }

    public class Annotation
    {
        private readonly PdfAnnotation _annotation;

        internal Annotation(PdfAnnotation annotation)
        {
            _annotation = annotation;
        }

        public AnnotationType AnnotationType =>
            _annotation.Elements.GetName("/Subtype") == "/FileAttachment"
                ? AnnotationType.FileAttachment
                : AnnotationType.Other;
    }

    /// <summary>
    /// A page's annotations, 1-based.
    /// </summary>
    public class AnnotationCollection
    {
        private readonly Page _page;

        internal AnnotationCollection(Page page)
        {
            _page = page;
        }

        public int Count => _page.PdfPage.HasAnnotations ? _page.PdfPage.Annotations.Count : 0;

        public Annotation this[int number] => new Annotation(_page.PdfPage.Annotations[number - 1]);

        public void Delete(int number)
        {
            PdfAnnotations annotations = _page.PdfPage.Annotations;
            annotations.Remove(annotations[number - 1]);
            _page.Document.Changed();
        }
    }
}
