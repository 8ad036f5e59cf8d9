namespace DorveRex.Core
{

    /// <summary>
    ///     A class containing the results of the Prompt Dialog
    /// </summary>
    public interface IPromptResult
    {

        /// <summary>
        ///     Gets a value indicating whether the user clicked the OK Button
        /// </summary>
        bool Ok { get; }

        /// <summary>
        ///     Gets the text that the user entered in the input control / textbox
        /// </summary>
        string Text { get; }

    }
}
