using System;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// One info card shown on the display profile's screen. Tells the screen when the card plays
    /// media, so a timer does not close it in the middle.
    /// </summary>
    public class ProfileInfoCardViewVC : InfoCardViewVC
    {
        public event Action ShowingMediaPlayableInfoCard;

        public ProfileInfoCardViewVC(IViewLoader viewLoader, IDBSingleProfileService dbService) : base(viewLoader, dbService)
        {
        }

        public new INotifyPageStateChanged InitializeScreen(Guid infoCardId)
        {
            var screen = base.InitializeScreen(infoCardId);
            model.ShowingMediaPlayableInfoCard = playable =>
            {
                if (playable)
                    ShowingMediaPlayableInfoCard?.Invoke();
            };
            return screen;
        }
    }
}
