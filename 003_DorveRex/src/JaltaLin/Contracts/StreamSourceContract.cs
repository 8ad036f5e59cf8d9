using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// Media stream with one URL per container format; any may be null.
    /// </summary>
    public class StreamSourceContract
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool HasImage { get; set; }
        public string WebM { get; set; }
        public string Ogg { get; set; }
        public string Mp4 { get; set; }
        public string Mp3 { get; set; }

        public bool Video { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// Shared by every profile rather than owned by this one.
        /// </summary>
        public bool IsGlobal { get; set; }
    }
}
