/*
 * Partial content view whose constructor only loads its layout declared in markup.
 */
namespace Obbezo.WM.DataTemplates.PackedPickItem {
    public partial class NonTraceablePickListItemContentView : global::Obbezo.WM.Controls.BaseContentView {
        public NonTraceablePickListItemContentView() {
            InitializeComponent();
        }
    }
}
