namespace Obbezo.WM.Droid
{
    /// <summary>
    /// The ids of the app's Android resources that the head reads.
    /// </summary>
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int colorAccent = 0x7f040001;
        }

        public partial class Id
        {
            public const int toolbar = 0x7f0a0001;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f0d0001;
            public const int Toolbar = 0x7f0d0002;
        }
    }
}
