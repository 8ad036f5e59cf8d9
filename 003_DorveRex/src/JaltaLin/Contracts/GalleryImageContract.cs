/*
 * Describes one gallery image with an optional profile and location, an upload timestamp stored as
 * a long, an optional availability window and a nullable conversion flag.
 */
using System;

namespace JaltaLin.Contracts
{
    public class GalleryImageContract
    {
        public Guid Id { get; set; }
        public bool Readonly { get; set; }

        public Guid? ProfileId { get; set; }
        public Guid? LocationId { get; set; }
        public bool Deleted { get; set; }

        public string Title { get; set; }

        public long TimeStampUploaded { get; set; }

        public DateTime? AvailableTo { get; set; }
        public DateTime? AvailableFrom { get; set; }

        /// <summary>
        /// Nullable, so null is a third state alongside true and false.
        /// </summary>
        public bool? FileConverted { get; set; }
    }
}
