namespace OneNoteNativeConnector
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Reflection;

    // use this: http://msdn.microsoft.com/en-us/library/microsoft.office.interop.onenote.applicationclass.applicationclass_properties.aspx

    // <summary>
    // This class hides the implements of the interop.
    // </summary>
    class OneNote
    {
        /// <summary>
        /// The interop instance.
        /// </summary>
        private object oneNote;

        /// <summary>
        /// Initializes a new instance of the OneNote class.
        /// </summary>
        public OneNote()
        {
            // Binds late through the ProgID, so no interop assembly is needed and every member
            // below is called by name through InvokeMember.
            try
            {
                // CreateObject activates the COM class registered for the ProgID. Under Mono, which
                // has no COM, it creates the class whose ProgId fits from the assemblies beside the exe.
                oneNote = Microsoft.VisualBasic.Interaction.CreateObject("OneNote.Application");
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~OneNote()
        {
            // Runs on the finalizer thread when the object is collected. There is no Dispose, so
            // the COM reference is held until then. The null check covers a constructor that threw
            // before assigning, because a partly built object is still finalized. Only a COM
            // object is released: ReleaseComObject throws on a managed one.
            if (oneNote != null && Marshal.IsComObject(oneNote))
            {
                Marshal.ReleaseComObject(oneNote);
            }
        }

        /// <summary>
        /// Creates a new page in the specified section.
        /// </summary>
        /// <param name="bstrSectionID">The ID of the section in which to create the page</param>
        /// <param name="pbstrPageID">The ID of the notebook page to create</param>
        /// <param name="npsNewPageStyle">The new page style</param>
        public void CreateNewPage(string bstrSectionID, out string pbstrPageID, NewPageStyle npsNewPageStyle)
        {
            // Marks index 1 as by-reference so the page ID set by the COM method is copied back
            // into parameters[1]. The index must match the position of the String.Empty
            // placeholder.
            ParameterModifier pm = new ParameterModifier(3);
            pm[1] = true;

            // String.Empty fills the output slot so that argument goes out typed as a string.
            object[] parameters = new object[]{ 
                bstrSectionID, String.Empty, npsNewPageStyle
            };

            oneNote.GetType().InvokeMember("CreateNewPage", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, oneNote, parameters, new ParameterModifier[]{ pm }, null, null);

            // If the call leaves something other than a string in the slot, this yields null.
            pbstrPageID = parameters[1] as string;
        }

        /// <summary>
        /// Deletes an element from a notebook page.
        /// </summary>
        /// <param name="bstrPageID">The ID of the notebook page containing the element to delete.</param>
        /// <param name="bstrObjectID">The element ID of the element to delete.</param>
        /// <param name="dateExpectedLastModified">The date that the specified element was expected to have been last modified. The function will succeed only if this date matches (essentially, if no can else has modified the element since this last date), in which case the element will be deleted, and the modified datestamps of its sibling elements will be updated.</param>
        public void DeletePageContent(string bstrPageID, string bstrObjectID, DateTime dateExpectedLastModified)
        {
            object[] parameters = new object[]{ 
                bstrPageID, bstrObjectID, dateExpectedLastModified
            };

            // There are no outputs, so no ParameterModifier is passed. The call fails if the date
            // does not match the element's last modification.
            oneNote.GetType().InvokeMember("DeletePageContent", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, oneNote, parameters);
        }

        /// <summary>
        /// Returns all notebooks, section groups, sections, and pages that contain the specified custom metadata.
        /// </summary>
        /// <param name="bstrStartNodeID">The element at which the search begins.</param>
        /// <param name="bstrSearchStringName">The name of the custom metadata to search for.</param>
        /// <param name="pbstrHierarchyXmlOut">Returns the hierarchy XML.</param>
        /// <param name="fIncludeUnindexedPages">If True, OneNote also searches pages that have not yet been indexed for search.</param>
        public void FindMeta(string bstrStartNodeID, string bstrSearchStringName, out string pbstrHierarchyXmlOut, bool fIncludeUnindexedPages)
        {
            // The output is the third of four arguments, so index 2 is marked by-reference.
            // Afterwards parameters[2] holds the hierarchy XML.
            ParameterModifier pm = new ParameterModifier(4);
            pm[2] = true;

            object[] parameters = new object[]{ 
                bstrStartNodeID, bstrSearchStringName, String.Empty, fIncludeUnindexedPages
            };

            oneNote.GetType().InvokeMember("FindMeta", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, oneNote, parameters, new ParameterModifier[]{ pm }, null, null);

            pbstrHierarchyXmlOut = parameters[2] as string;
        }

        /// <summary>
        /// Returns the hierarchy of OneNote notebooks.
        /// </summary>
        /// <param name="bstrStartNodeID">The element ID of the element at which to begin the hierarchy. If this is an empty string, the hierarchy begins at the root of the notebook hierarchy.</param>
        /// <param name="hsScope">The scope of the hierarchy to return (that is, how deep into the hierarchy you want to dig).</param>
        /// <param name="pbstrHierarchyXmlOut">The hierarchy XML.</param>
        public void GetHierarchy(string bstrStartNodeID, HierarchyScope hsScope, out string pbstrHierarchyXmlOut)
        {
            // Only index 2, the XML output, is by-reference. The start ID and scope are passed by
            // value.
            ParameterModifier pm = new ParameterModifier(3);
            pm[2] = true;

            object[] parameters = new object[]{ 
                bstrStartNodeID, hsScope, String.Empty
            };

            oneNote.GetType().InvokeMember("GetHierarchy", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, oneNote, parameters, new ParameterModifier[]{ pm }, null, null);

            pbstrHierarchyXmlOut = parameters[2] as string;
        }

        /// <summary>
        /// Returns the content of the specified notebook page or outline.
        /// </summary>
        /// <param name="bstrPageID">The notebook page's element ID, as assigned by OneNote.</param>
        /// <param name="pbstrPageXmlOut">Returns the notebook page's content.</param>
        /// <param name="pageInfoToExport">Specifies which data to return.</param>
        public void GetPageContent(string bstrPageID, out string pbstrPageXmlOut, PageInfo pageInfoToExport)
        {
            // The output sits between the page ID and the PageInfo value, hence index 1.
            ParameterModifier pm = new ParameterModifier(3);
            pm[1] = true;

            object[] parameters = new object[]{ 
                bstrPageID, String.Empty, pageInfoToExport
            };

            oneNote.GetType().InvokeMember("GetPageContent", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, oneNote, parameters, new ParameterModifier[]{ pm }, null, null);

            pbstrPageXmlOut = parameters[1] as string;
        }
        
        /// <summary>
        /// Retrieves the path to a OneNote-related folder, notebook, or section.
        /// </summary>
        /// <param name="slToGet">The folder, notebook, or section whose path you want to retrieve. </param>
        /// <param name="pbstrSpecialLocationPath">Returns the path of the folder, notebook, or section.</param>
        public void GetSpecialLocation(SpecialLocation slToGet, out string pbstrSpecialLocationPath)
        {
            // There are two arguments, and the path comes back through index 1.
            ParameterModifier pm = new ParameterModifier(2);
            pm[1] = true;

            object[] parameters = new object[]{ 
                slToGet, String.Empty
            };

            oneNote.GetType().InvokeMember("GetSpecialLocation", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, oneNote, parameters, new ParameterModifier[]{ pm }, null, null);

            pbstrSpecialLocationPath = parameters[1] as string;
        }

        /// <summary>
        /// Brings the specified notebook, section group, section, or page to the foreground in OneNote.
        /// </summary>
        /// <param name="bstrHierarchyObjectID">The element ID of the notebook, section group, section, or page to display.</param>
        /// <param name="bstrObjectID">The element ID of the outline element or page level cell to select. If this is an empty string, the first element is selected.</param>
        /// <param name="fNewWindow">If True, the content will be displayed in a new OneNote window.</param>
        public void NavigateTo(string bstrHierarchyObjectID, string bstrObjectID, bool fNewWindow)
        {
            object[] parameters = new object[]{ 
                bstrHierarchyObjectID, bstrObjectID, fNewWindow
            };

            // All three arguments are inputs, so the overload without modifiers is enough.
            oneNote.GetType().InvokeMember("NavigateTo", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, oneNote, parameters);
        }

        /// <summary>
        /// Creates or begins tracking changes to the folder at the specified path.
        /// </summary>
        /// <param name="bstrPath">The path of a folder to create or track changes to.</param>
        /// <param name="bstrRelativeToObjectID">If you cftFolder for cftIfNotExist and this argument contains the element ID of a folder into which the new folder is placed, the bstrPath argument specifies folder relative to this element.</param>
        /// <param name="pbstrObjectID">The element ID of the folder.</param>
        /// <param name="cftIfNotExist">Creates the specified folder if it doesn't already exist.</param>
        public void OpenHierarchy(string bstrPath, string bstrRelativeToObjectID, out string pbstrObjectID, CreateFileType cftIfNotExist)
        {
            // The object ID is the third of four arguments, so index 2 is marked to read it back.
            ParameterModifier pm = new ParameterModifier(4);
            pm[2] = true;

            object[] parameters = new object[]{ 
                bstrPath, bstrRelativeToObjectID, String.Empty, cftIfNotExist
            };

            oneNote.GetType().InvokeMember("OpenHierarchy", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, oneNote, parameters, new ParameterModifier[]{ pm }, null, null);

            pbstrObjectID = parameters[2] as string;
        }

        /// <summary>
        /// Modifies the content of the specified notebook page.
        /// </summary>
        /// <param name="bstrPageChangesXmlIn">The changes to the page's content. To avoid an error, include the namespace as specified by the DefaultNamespace attribute in the root &lt;one:Page&gt; element.</param>
        /// <param name="dateExpectedLastModified">The date that the specified page was expected to have been last modified. The function will succeed only if this date matches (essentially, if no one else has modified the page since this last date), in which case the page will be updated.</param>
        public void UpdatePageContent(string bstrPageChangesXmlIn, DateTime dateExpectedLastModified)
        {
            object[] parameters = new object[]{ 
                bstrPageChangesXmlIn, dateExpectedLastModified
            };

            // There is no output. The page ID travels inside the XML, and the call fails if the
            // date differs from the page's last modification.
            oneNote.GetType().InvokeMember("UpdatePageContent", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, oneNote, parameters);
        }

    }
}
