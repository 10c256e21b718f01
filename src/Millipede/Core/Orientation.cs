#if ANDROID
using View = Android.Views.View;
using AndroidView =  Android.Views.View;
using Millipede.Core;
#endif

namespace Millipede.Core
{
	/// <summary>
	/// Access the interface orientation for a view
	/// </summary>
	public interface IAppInterface
	{
		InterfaceOrient.Orientations CurrentOrientation { get; }
	}
}
