using System;
using Newtonsoft.Json;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// A named carer position that an event can need instead of a named carer.
    /// </summary>
    public class CarerPositionContract
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Same value as Id, kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public Guid CarerPositionId => Id;
    }
}
