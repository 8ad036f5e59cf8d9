using System;

namespace JaltaLin.Contracts
{
    public class GameContract
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool HasImage { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Per-profile choice flag sent with the shared game list.
        /// </summary>
        public bool Selected { get; set; }
        /// <summary>
        /// Shared by every profile rather than owned by this one.
        /// </summary>
        public bool IsGlobal { get; set; }
    }
}
