namespace Obbezo.WM.Models.Objects.Infrastructure
{
    /// <summary>
    /// Class representing an assembly (plugin) on the server.
    /// </summary>
    public class ServerAssembly
    {
        /// <summary>
        /// Gets or sets the name of this assembly.
        /// </summary>
        public string AssemblyName { get; set; }

        /// <summary>
        /// Gets or sets the version of this assembly.
        /// </summary>
        public string AssemblyVersion { get; set; }

        /// <summary>
        /// Gets or sets the date this assembly was last written.
        /// </summary>
        public string LastWriteDateTime { get; set; }
    }
}
