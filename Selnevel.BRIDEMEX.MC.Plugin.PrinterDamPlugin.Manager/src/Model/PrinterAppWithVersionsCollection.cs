namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents PrinterAppWithVersionsCollection.
    /// </summary>
    public class PrinterAppWithVersionsCollection
    {
        /// <summary>
        /// For extract of UI display
        /// </summary>
        private readonly IDictionary<string, AppWithVersion> m_collection = new Dictionary<string, AppWithVersion>();

        /// <summary>
        /// Add item to the list
        /// </summary>
        /// <param name="app">Printer application</param>
        public void Add(PrinterApplication app)
        {
            // The first entry for an id fixes Name and AppType; later entries with that id only
            // add a version.
            if (!this.m_collection.ContainsKey(app.Id))
            {
                this.m_collection.Add(app.Id, new AppWithVersion(app));
            }
            else
            {
                // Versions is a HashSet, so a repeated version for the same id is stored once.
                this.m_collection[app.Id].Versions.Add(app.Version);
            }
        }

        /// <summary>
        /// Add range.
        /// </summary>
        /// <param name="apps">Printer application.</param>
        public void AddRange(IEnumerable<PrinterApplication> apps)
        {
            foreach (PrinterApplication app in apps)
            {
                this.Add(app);
            }
        }

        /// <summary>
        /// Convert to list sorted  
        /// </summary>
        /// <returns>List of app.</returns>
        public IList<PrinterAppWithVersions> ToList()
        {
            // Versions are ordered through AppVersion, so "1.10" sorts after "1.9" rather than by
            // string order.
            return this.m_collection.Select(c => new PrinterAppWithVersions()
            {
                Id = c.Key,
                Name = c.Value.Name,
                AppType = c.Value.AppType,
                Versions = c.Value.Versions.Select(v => new AppVersion(v)).OrderBy(v => v).Select(v => v.Version).ToArray()
            }).ToList();
        }

        /// <summary>
        /// Represents a App with version class.
        /// </summary>
        public class AppWithVersion
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AppWithVersion"/> class.
            /// </summary>
            /// <param name="app">Printer application.</param>
            public AppWithVersion(PrinterApplication app)
            {
                // One fixed application id always gets a fixed display name in place of the name
                // it carries.
                this.Name = (app.Id == "e7654b49-3e65-4cd5-9d29-c4a5a436061a") ? "Default Authentication/DepartmentID Authentication" : app.Name;
                this.AppType = app.AppType;
                this.Versions.Add(app.Version);
            }

            /// <summary>
            /// Gets/Sets Versions.
            /// </summary>
            public HashSet<string> Versions { get; set; } = new HashSet<string>();

            /// <summary>
            /// Gets/Sets Name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets/Sets AppType.
            /// </summary>
            public ApplicationType AppType { get; set; }
        }
    }
}
