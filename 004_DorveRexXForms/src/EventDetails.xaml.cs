#pragma warning disable RECS0108 // Warns about static fields in generic types
namespace DorveRex.XForms
{
    using global::Xamarin.Forms;
	using global::Xamarin.Forms.Xaml;
	using System.CodeDom.Compiler;
	using System.Diagnostics.CodeAnalysis;

	[XamlFilePath("ScreenViews\\Common\\EventDetails.xaml")]
	public partial class EventDetails : global::Xamarin.Forms.Grid
	{
		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::DorveRex.XForms.StyledDatePicker DatePicker;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private global::DorveRex.XForms.CircleView ColorCircle;

		public EventDetails ()
		{
			InitializeComponent ();
		}
	}
}
#pragma warning restore RECS0108 // Warns about static fields in generic types
