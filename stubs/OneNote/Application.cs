// Stand-in for OneNote 2010's COM server "OneNote.Application", a Windows host program that
// these machines lack. Mono has no COM: the connector creates this class through its ProgId.
namespace Microsoft.Office.Interop.OneNote
{
    using System.Runtime.InteropServices;

    [ProgId("OneNote.Application")]
    public class Application
    {
    }
}
