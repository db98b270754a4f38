namespace OneNoteNativeConnector
{
    /// <summary>
    /// An immutable holder whose values are fixed at construction. The constructor takes name, ID
    /// and path in that order.
    /// </summary>
    class Notebook
    {
        private string id;

        private string name;

        private string path;

        /// <summary>
        /// Notebook ID.
        /// </summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Notebook name.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Notebook path.
        /// </summary>
        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Notebook name.</param>
        /// <param name="id">Notebook ID.</param>
        /// <param name="path">Notebook path.</param>
        public Notebook(string name, string id, string path)
        {
            this.name = name;
            this.id = id;
            this.path = path;
        }
    }
}
