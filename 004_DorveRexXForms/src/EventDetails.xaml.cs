namespace DorveRex.XForms
{

	public partial class EventDetails : global::Xamarin.Forms.Grid
	{
		public EventDetails ()
		{
			InitializeComponent ();
		}
	}
}
