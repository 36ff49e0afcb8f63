/*
 * Stand-in for Aspose.PDF's pages (see Document.cs): 1-based, as the program indexes them.
 */
using Aspose.Pdf.Annotations;
using PdfSharp.Pdf;
using System.Collections;

namespace Aspose.Pdf
{
    public class Page
    {
        internal Page(Document document, PdfPage pdfPage)
        {
            Document = document;
            PdfPage = pdfPage;
        }

        internal Document Document { get; }

        internal PdfPage PdfPage { get; set; }

        /// <summary>
        /// The page's 1-based place in its document.
        /// </summary>
        public int Number => Document.Pages.IndexOf(this) + 1;

        public AnnotationCollection Annotations => new AnnotationCollection(this);

        public void AddStamp(TextStamp stamp)
        {
            stamp.Draw(PdfPage);
            Document.Changed();
        }
    }

    public class PageCollection : IEnumerable<Page>
    {
        private readonly Document _document;
        private readonly List<Page> _pages = new List<Page>();

        internal PageCollection(Document document)
        {
            _document = document;

            foreach (PdfPage page in document.Pdf.Pages)
                _pages.Add(new Page(document, page));
        }

        public int Count => _pages.Count;

        public Page this[int number] => _pages[number - 1];

        /// <summary>
        /// Copies a page of this or any other document to the end.
        /// </summary>
        public void Add(Page page)
        {
            PdfPage source = page.Document.ForImport().Pages[page.Number - 1];
            _pages.Add(new Page(_document, _document.Pdf.AddPage(source)));
            _document.Changed();
        }

        public void Delete(int number)
        {
            _document.Pdf.Pages.RemoveAt(number - 1);
            _pages.RemoveAt(number - 1);
            _document.Changed();
        }

        public IEnumerator<Page> GetEnumerator()
        {
            return _pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal int IndexOf(Page page)
        {
            return _pages.IndexOf(page);
        }

        /// <summary>
        /// Points each page at its place in the document read back after a save.
        /// </summary>
        internal void Rebind()
        {
            for (int i = 0; i < _pages.Count; i++)
                _pages[i].PdfPage = _document.Pdf.Pages[i];
        }
    }
}
