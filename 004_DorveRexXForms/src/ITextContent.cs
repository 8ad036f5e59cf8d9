using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// A control that shows a text: the text and how it is drawn.
    /// </summary>
    public interface ITextContent
    {
        string DefaultText { get; set; }
        Color TextColor { get; set; }
        double FontSize { get; set; }
        float FontNormalizedSize { get; set; }
        bool IsBold { get; set; }
    }
}
