/*
 * Loads every profile's games through the multi-profile service and shows the ones marked Selected
 * as tappable items. RefreshModel sets a loading status and the busy flag, then starts the fetch.
 * The continuation stores any error message, then on the UI-thread runner clears busy. On success
 * it builds item view models, routes each tap to GameSelected, gives each a bundled default image
 * that is replaced by a stored image when one exists, and publishes the list with an empty-list
 * flag.
 */
using DorveRex.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dependentor = DorveRex.Core.Dependentor;

namespace Cyvimex
{
    public class ProfileGamesOverviewVM : ProfileModuleVM<Profile,IDBMultiProfileService>
    {
        private Action<Action> uiThreadRunner;

        private string _Status;

        private IList<GameItemVM> _Games;

        public event EventHandler<GameItemVM> GameSelected;

        public ProfileGamesOverviewVM(Action<Action> uiThreadRunner, Profile profile, IDBMultiProfileService dbService) : base(dbService)
        {
            Profile = profile;
            this.uiThreadRunner = uiThreadRunner;
        }

        public override void RefreshModel()
        {
            Status = AppResourcesDisplay.Loading;
            PageBusy = true;
            // PageBusy has no notifying setter, so the change is raised explicitly.
            NotifyPropertyChanged(nameof(PageBusy), true);
            dbService.GetProfileGamesAsync().ContinueWith(srvc_GetGamesCompleted);
        }

        private void srvc_GetGamesCompleted(Task<IEnumerable<WithProfileId<ProfileGameModel>>> task)
        {
            if (task.Status != TaskStatus.RanToCompletion)
            {
                Status = task.Exception?.Message;
            }

            uiThreadRunner.Invoke(() =>
            {
                PageBusy = false;
                NotifyPropertyChanged(nameof(PageBusy), true);

                // After a fault or cancellation, the page just stops being busy. Status already
                // holds the message, or null if cancelled.
                if (task.Status != TaskStatus.RanToCompletion)
                    return;

                // Only games flagged Selected are shown. Each keeps its profile id so its image is
                // read from the right profile.
                var game_vms = task.Result.Where(pg => pg.Item.Selected).Select(pg => new
                {
                    profileId = pg.ForProfileId,
                    game = new GameItemVM(pg.Item)
                }).ToList();

                foreach (var game in game_vms)
                {
                    // Each foreach iteration captures its own variable, so every tap reports the
                    // game it belongs to.
                    game.game.GameTappedCommand = new Command(p => GameSelected?.Invoke(this, game.game));
                    // The bundled picture is set first, so items without a stored image still show
                    // one.
                    game.game.Image = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromResource("ModulesGames.png");
                    if (game.game.HasImage)
                        game.game.Image = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() => {
                            // This runs when the image utility invokes the factory, not during the
                            // loop. A non-null stream is rewound to 0 before it is returned.
                            var image = dbService.SelectProfile(game.profileId).GetGameImageAsync(game.game.Id).Result;

                            if (image != null)
                                image.Position = 0;

                            return image;
                        });
                }

                Games = game_vms.Select(g => g.game).ToList();
                // True only for an empty list, e.g. 0 selected games out of 5.
                GamesInfoVisible = Games.Count <= 0;
                NotifyPropertyChanged(nameof(GamesInfoVisible), true);
            });
        }

        public string Status
        {
            get { return _Status; }
            set { if (_Status != value) { _Status = value; NotifyPropertyChanged(nameof(Status), true); } }
        }

        public bool PageBusy { get; set; }

        public IList<GameItemVM> Games
        {
            get { return _Games; }
            set { if (_Games != value) { _Games = value; NotifyPropertyChanged(nameof(Games), true); } }
        }

        public bool GamesInfoVisible { get; set; }
    }
}
