/*
 * Button subclass exposing a bindable boolean WrapWord, default false, bound one-way.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
	public class SecretButton : Button
	{
		public static BindableProperty WrapWordProperty = BindableProperty.Create(
			propertyName: "WrapWord",
			returnType: typeof(bool),
			declaringType: typeof(SecretButton),
			defaultValue: false,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var control = bindable as SecretButton;
				if (control != null)
				{
					// This writes the new value back through the property. Setting an equal value
					// raises no further change, so it does not recurse.
					control.WrapWord = (bool)newValue;
				}
			}
		);

		public bool WrapWord
		{
			get { return (bool)GetValue(WrapWordProperty); }
			set { SetValue(WrapWordProperty, value); }
		}

		public SecretButton ()
		{
			
		}
	}
}
