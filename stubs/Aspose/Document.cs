/*
 * Stand-in for Aspose.PDF's Document, which no registry serves: a small replacement written from
 * the program's calls, with only the members it uses. PDFsharp 6.2.4 does the PDF work. PDFsharp
 * copies pages only out of a document opened for import, and writes a document only once, so a
 * Document keeps a modifiable PDFsharp document, reads it back after each save, and keeps an
 * import copy of its current state for the pages that other documents take from it.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System.Text;

namespace Aspose.Pdf
{
    public class Document : IDisposable
    {
        /// <summary>
        /// Import copy of the current state; null once the document has changed since it was made.
        /// </summary>
        private PdfDocument _importCopy;

        public Document()
        {
            Pdf = new PdfDocument();
            Pages = new PageCollection(this);
        }

        public Document(string path) : this(path, null)
        {
        }

        /// <summary>
        /// A file that is not a PDF throws InvalidPdfFileFormatException; a missing or wrong
        /// password throws InvalidPasswordException; a damaged PDF throws PDFsharp's error.
        /// </summary>
        public Document(string path, string password)
        {
            byte[] bytes = File.ReadAllBytes(path);

            if (!Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 1024)).Contains("%PDF-"))
                throw new InvalidPdfFileFormatException($"'{Path.GetFileName(path)}' is not a PDF file.");

            _importCopy = Open(bytes, password, PdfDocumentOpenMode.Import)
                ?? throw new InvalidPasswordException(password == null
                    ? $"'{Path.GetFileName(path)}' needs a password."
                    : $"The password does not open '{Path.GetFileName(path)}'.");

            // A user password reads the file but only the owner password lets PDFsharp modify it;
            // then the pages are copied into a new document.
            Pdf = Open(bytes, password, PdfDocumentOpenMode.Modify) ?? CopyPages(_importCopy);
            Pages = new PageCollection(this);
        }

        internal PdfDocument Pdf { get; private set; }

        public PageCollection Pages { get; }

        public EmbeddedFileCollection EmbeddedFiles => new EmbeddedFileCollection(this);

        /// <summary>
        /// The portfolio dictionary of the catalog; setting null drops the portfolio.
        /// </summary>
        public PdfDictionary Collection
        {
            get => Pdf.Internals.Catalog.Elements.GetDictionary("/Collection");
            set
            {
                if (value == null)
                    Pdf.Internals.Catalog.Elements.Remove("/Collection");
                else
                    Pdf.Internals.Catalog.Elements["/Collection"] = value;

                Changed();
            }
        }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Write());
        }

        public void Save(Stream stream)
        {
            stream.Write(Write());
        }

        public void Dispose()
        {
            Pdf.Dispose();
            _importCopy?.Dispose();
        }

        internal void Changed()
        {
            _importCopy = null;
        }

        /// <summary>
        /// The import copy that other documents copy this document's pages from.
        /// </summary>
        internal PdfDocument ForImport()
        {
            return _importCopy ??= PdfReader.Open(new MemoryStream(Write()), PdfDocumentOpenMode.Import);
        }

        /// <summary>
        /// Writes the document and reads the bytes back as the document to go on with, since
        /// PDFsharp saves a document only once.
        /// </summary>
        private byte[] Write()
        {
            using MemoryStream stream = new MemoryStream();
            Pdf.Save(stream, false);
            byte[] bytes = stream.ToArray();

            Pdf.Dispose();
            Pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
            Pages.Rebind();
            return bytes;
        }

        /// <summary>
        /// The provider is asked only when the password does not open the file in this mode, and
        /// aborting makes PDFsharp return null.
        /// </summary>
        private static PdfDocument Open(byte[] bytes, string password, PdfDocumentOpenMode mode)
        {
            return PdfReader.Open(new MemoryStream(bytes), password, mode, args => args.Abort = true);
        }

        private static PdfDocument CopyPages(PdfDocument source)
        {
            PdfDocument copy = new PdfDocument();

            foreach (PdfPage page in source.Pages)
                copy.AddPage(page);

            return copy;
        }
    }

    /// <summary>
    /// The document's embedded files, kept in the catalog's name tree.
    /// </summary>
    public class EmbeddedFileCollection
    {
        private readonly Document _document;

        internal EmbeddedFileCollection(Document document)
        {
            _document = document;
        }

        public void Delete()
        {
            PdfDictionary names = _document.Pdf.Internals.Catalog.Elements.GetDictionary("/Names");

            if (names == null || !names.Elements.ContainsKey("/EmbeddedFiles"))
                return;

            names.Elements.Remove("/EmbeddedFiles");
            _document.Changed();
        }
    }

    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(string message) : base(message)
        {
        }
    }

    public class InvalidPdfFileFormatException : Exception
    {
        public InvalidPdfFileFormatException(string message) : base(message)
        {
        }
    }
}
