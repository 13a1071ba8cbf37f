/*
 * Attaches to a page and adds the toolbar items configured for the current runtime platform (iOS,
 * Android or UWP) to that page's toolbar. Any other platform adds nothing and logs a debug
 * message.
 */
using ObriMex.Core;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
namespace ObriMex.Pages.Utils
{
	public class OnPlatformToolbarItems : Behavior<Page>
	{
		protected override void OnAttachedTo(Page bindable)
		{
			var list = new List<ToolbarItem>();
			switch (Device.RuntimePlatform)
			{
			case Device.iOS:
				list = iOS.ToList();
				break;
			case Device.Android:
				list = Android.ToList();
				break;
			case Device.UWP:
				list = Uwp.ToList();
				break;
			default:
				Log.Debug("OnPlatformToolbarItems.OnAttachedTo Platform not supported", null);
				break;
			}
			foreach (ToolbarItem item in list)
			{
				bindable.ToolbarItems.Add(item);
			}
			base.OnAttachedTo(bindable);
		}
		public OnPlatformToolbarItems()
		{
			// Each list starts empty, so a platform left unset adds no items instead of failing on
			// null.
			iOS = new List<ToolbarItem>();
			Android = new List<ToolbarItem>();
			Uwp = new List<ToolbarItem>();
		}
		public IList<ToolbarItem> iOS
		{
			get;
			set;
		}
		public IList<ToolbarItem> Android
		{
			get;
			set;
		}
		public IList<ToolbarItem> Uwp
		{
			get;
			set;
		}
	}
}
