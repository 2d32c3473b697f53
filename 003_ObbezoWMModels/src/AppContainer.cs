namespace Obbezo.WM.Models
{
    /// <summary>
    /// This is necessary due to how the Maui Dependency injection works, the container is not exposed like other people's. 
    /// Moving this into a standalone class solved the issue of a class being unable to inherit itself, and also serves as an
    /// accessor to access the container for manual injection from within the class encapsulating this one.
    /// </summary>
    public static class AppContainer
    {
        /// <summary>
        /// Null until something assigns it, so check it before resolving anything from it.
        /// </summary>
        public static Autofac.IContainer Container { get; set; }
    }
}
