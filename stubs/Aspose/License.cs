/*
 * Stand-in for the licence classes of Aspose.PDF and Aspose.Email, which no registry serves. It
 * verifies no licence, so it refuses every one by throwing; the library itself works unlicensed.
 */
namespace Aspose.Pdf
{
    public class License
    {
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("The PDF library's licence could not be verified.");
        }
    }
}

namespace Aspose.Email
{
    public class License
    {
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("The email library's licence could not be verified.");
        }
    }
}
