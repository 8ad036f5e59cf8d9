namespace DorveRex.Core
{
    /// <summary>
    /// Carries the model that currently needs refreshing.
    /// </summary>
    public class CurrentModelEventArgs
    {
        /// <summary>
        /// When reading this event, current mode needs to casted to the correct type.
        /// </summary>
        public IModelRefresher Model { get; set; }
    }
}
