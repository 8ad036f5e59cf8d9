/*
 * Bundles configuration lists (event images, carers, tags, event sounds, profile views, stream
 * sources, games, permission strings and carer positions) under one integer ResultVersion.
 */
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class ProfileConfigSync
    {
        public int ResultVersion { get; set; }
        public IEnumerable<EventImageContract> EventImages { get; set; }
        public IEnumerable<CarerContract> Carers { get; set; }
        public IEnumerable<TagContract> Tags { get; set; }
        public IEnumerable<EventSoundContract> EventSounds { get; set; }
        public IEnumerable<ProfileViewContract> ProfileViews { get; set; }
        public IEnumerable<StreamSourceContract> StreamSources { get; set; }
        public IEnumerable<GameContract> Games { get; set; }
        public IEnumerable<string> Permissions { get; set; }

        public IEnumerable<CarerPositionContract> Positions { get; set; }
    }
}
