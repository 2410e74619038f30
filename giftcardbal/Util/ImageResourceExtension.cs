/*
 * XAML markup extension that turns its Source name into a path through FileController.ImagePath,
 * or yields null when Source is unset.
 */
using giftcardbal.Controller;

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace giftcardbal.Util
{
	[ContentProperty ("Source")]
	public class ImageResourceExtension : IMarkupExtension
	{
		public string Source { get; set; }
		
		public object ProvideValue (IServiceProvider serviceProvider)
		{
			if (Source == null) {
				return null;
			}

			return FileController.ImagePath (Source);
		}
	}
}
