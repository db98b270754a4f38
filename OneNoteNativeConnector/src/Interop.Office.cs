namespace OneNoteNativeConnector
{
    /// <summary>
    /// The setting of page layout.
    /// </summary>
    public enum NewPageStyle
    {
        /// <summary>
        /// Special default specific to the providing application.
        /// </summary>
        npsDefault,
        /// <summary>
        /// Normal text page leading with a title.
        /// </summary>
        npsBlankPageWithTitle,
        /// <summary>
        /// Normal text page without a title.
        /// </summary>
        npsBlankPageNoTitle,
    }

    /// <summary>
    /// The location of page to get.
    /// </summary>
    public enum SpecialLocation
    {
        /// <summary>
        /// Returns the path where OneNote's backup files are saved.
        /// </summary>
        slBackUpFolder,
        /// <summary>
        /// Returns the path where OneNote's unfiled notes are saved.
        /// </summary>
        slUnfiledNotesSection,
        /// <summary>
        /// Returns the path where the default notebook is saved.
        /// </summary>
        slDefaultNotebookFolder,
    }

    /// <summary>
    /// The range of page content to get.
    /// </summary>
    public enum PageInfo
    {
        /// <summary>
        /// Returns the basic page content and selection markup, but not the binary data or the ink data.
        /// </summary>
        piBasic,

        /// <summary>
        /// Not supported.
        /// </summary>
        piBinaryData,

        /// <summary>
        /// Not supported.
        /// </summary>
        piSelection,

        /// <summary>
        /// Not supported.
        /// </summary>
        piBinaryDataSelection,

        /// <summary>
        /// Returns page content, including binary data and selection.
        /// </summary>
        piAll = 3,
    }

    /// <summary>
    /// The range of hierarchy information.
    /// </summary>
    public enum HierarchyScope
    {
        /// <summary>
        /// Returns only the hierarchy data about the requested hierarchy element.
        /// </summary>
        hsSelf,
        /// <summary>
        /// Returns the whole subtree of the requested hierarchy element.
        /// </summary>
        hsChildren,
        /// <summary>
        /// Not supported.
        /// </summary>
        hsNotebooks,
        /// <summary>
        /// Not supported.
        /// </summary>
        hsSections,
        /// <summary>
        /// Not supported.
        /// </summary>
        hsPages,
    }

    /// <summary>
    /// The creating information.
    /// </summary>
    public enum CreateFileType
    {
        /// <summary>
        /// Before calling the method, if the folder, notebook, or section that you're opening with OpenHierarchy doesn't already exist, a value of cftNone indicates that OneNote created it automatically. 
        /// If a folder, notebook, or section with the specified path already exists, the ObjectID returned by OneNote will be the same as in previous OpenHierarchy calls.
        /// </summary>
        cftNone,
        /// <summary>
        /// Specifies to create a notebook.
        /// </summary>
        cftNotebook,
        /// <summary>
        /// Specifies to create a folder.
        /// </summary>
        cftFolder,
        /// <summary>
        /// Specifies to create a section.
        /// </summary>
        cftSection,
    }

    /// <summary>
    /// The format for publishing.
    /// </summary>
    public enum PublishFormat
    {
        /// <summary>
        /// Publish in OneNote 2010 format. Not supported.
        /// </summary>
        pfOneNote,
        /// <summary>
        /// Publish as a OneNote 2010 package. You can later use OneNote 2010 to publish the package to a .onepkg file or to publish it to the OneNote 2010 online notebook storage service. Not supported.
        /// </summary>
        pfOneNotePackage,
        /// <summary>
        /// Publish as an Internet Web page. Not supported.
        /// </summary>
        pfMHTML,
        /// <summary>
        /// Publish to an Adobe Acrobat document.
        /// </summary>
        pfPDF,
        /// <summary>
        /// Publish to an XPS Document. Not supported.
        /// </summary>
        pfXPS,
        /// <summary>
        /// Publish to a Microsoft Word document. Not supported.
        /// </summary>
        pfWord,
        /// <summary>
        /// Publish to a Windows extended metafile (EMF). Not supported.
        /// </summary>
        pfEMF,
    }

    /// <summary>
    /// The type of new page note to create.
    /// </summary>
    public enum NoteType
    {
        /// <summary>
        /// A non-session page.
        /// </summary>
        NonSession,
        /// <summary>
        /// A session page.
        /// </summary>
        Session,
        /// <summary>
        /// A session annotation page.
        /// </summary>
        SessionAnnotation,
    }

    /// <summary>
    /// Components of Microsoft Office.
    /// </summary>
    enum OfficeComponent
    {
        /// <summary>
        /// Values follow declaration order, Word as 0 through OneNote as 4. Reordering changes any
        /// stored or compared value.
        /// </summary>
        Word,
        Excel,
        PowerPoint,
        Outlook,
        OneNote,
    };
}
