/*
 * Extension-method form of a property copy, so it can be called on the source object; all work is
 * passed on to ModelHelper.CopySimpleProperties.
 */
namespace DorveRex.Core.LocalModel
{
    public static class ModelHelperExtensions
    {
        /// <summary>
        /// Extension form of ModelHelper.CopySimpleProperties.
        /// </summary>
        public static void CopySimpleProperties<SRC, DEST>(this SRC source, DEST destination)
            where SRC : new()
            where DEST : new()
        {
            ModelHelper.CopySimpleProperties(source, destination);
        }
    }
}
