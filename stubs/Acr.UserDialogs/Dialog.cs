// Stand-in for Acr.UserDialogs: what a dialog shows, handed to UserDialogs.Answer.
namespace Acr.UserDialogs
{
    public enum DialogKind { Alert, Confirm, Prompt, Login, ActionSheet }

    public class Dialog
    {
        public DialogKind Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public string Placeholder { get; set; }
        /// <summary>
        /// Pre-filled input (Prompt, Login).
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// The choices of an action sheet, destructive first when there is one.
        /// </summary>
        public string[] Buttons { get; set; }

        public override string ToString() =>
            $"[{Kind}] {Title}: {Message}" + (Buttons != null && Buttons.Length > 0 ? " {" + string.Join(" | ", Buttons) + "}"
                : Kind == DialogKind.Confirm ? " {" + OkText + " | " + CancelText + "}" : "");
    }
}
