using System;
using System.IO;
using OneNote = Microsoft.Office.Interop.OneNote;

namespace Tests
{
    /// <summary>
    /// Another client of the host, run as `mono Tests.exe NOTEBOOK IML...`: through the OneNote
    /// stand-in it files a page into the notebook's "Quabenor Data" section holding every .iml
    /// given, with the last of them named by the page's CurrentIml meta, and prints the
    /// notebook's ID.
    /// </summary>
    static class HostClient
    {
        static void Main(string[] args)
        {
            const string ns = "http://schemas.microsoft.com/office/onenote/2010/onenote";
            OneNote.Application host = new OneNote.Application();
            string folder, notebookId, sectionId, pageId;
            host.GetSpecialLocation(2, out folder);
            host.OpenHierarchy(Path.Combine(folder, args[0]), null, out notebookId, 1);
            host.OpenHierarchy(Path.Combine(folder, args[0], "Quabenor Data.one"), null, out sectionId, 3);
            host.CreateNewPage(sectionId, out pageId, 1);
            string files = "";
            for (int i = 1; i < args.Length; i++)
                files += String.Format("<one:Outline><one:OEChildren><one:OE><one:InsertedFile pathSource=\"{0}\" preferredName=\"{1}\" /></one:OE></one:OEChildren></one:Outline>", args[i], Path.GetFileName(args[i]));
            host.UpdatePageContent(String.Format("<one:Page xmlns:one=\"{0}\" ID=\"{1}\"><one:Meta name=\"CurrentIml\" content=\"{2}\" />{3}</one:Page>", ns, pageId, Path.GetFileName(args[args.Length - 1]), files), DateTime.MinValue);
            Console.Write(notebookId);
        }
    }
}
