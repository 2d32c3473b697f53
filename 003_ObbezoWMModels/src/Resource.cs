/*
 * A partial Resource class deriving from the Android designer base, with only a parameterless
 * constructor.
 */
namespace obbezo.wm.models 
{
	public partial class Resource : _Microsoft.Android.Resource.Designer.Resource
	{
		public Resource()
			: base()
		{
		}
	}
}
