namespace Obbezo.WM
{
	public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
	{
	}
}
