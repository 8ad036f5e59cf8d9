/*
 * Hosts a web game. RefreshModel loads the page source and then asks the database for the saved
 * state of game.Id, passing a non-blank result to the page through CallJSCommand as an
 * "mmxLoadGameState" call. Saving runs the other way: SaveGameState sends "mmxGetGameState" to the
 * page, and CallJSResultCommand writes whatever parameter it receives back to the database as the
 * state string. CallJSCommand is assigned from outside, and while it is null neither loading nor
 * saving reaches the page.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.HelperModels;

namespace DorveRex.Core
{
    class GameVM : INotifyPropertyChanged, IModelRefresher
    {
        public EventHandler CloseEvent;
        protected GameItemVM game;

        private IDBUserService dbService;

        public GameVM(IDBUserService dbService, GameItemVM game)
        {
            this.game = game;
            this.dbService = dbService;

            CloseCommand = new Command((p) =>
            {
                CloseEvent?.Invoke(this, EventArgs.Empty);
            });

            // The parameter's ToString() is what gets stored, so the call needs a non-null
            // parameter.
            CallJSResultCommand = new Command(async(p) =>
            {
                var gameState = p.ToString();
                await dbService.UpdateGameStateAsync(game.Id, gameState);
            });
        }

        public void SaveGameState()
        {
            if (CallJSCommand != null)
            {
                CallJSCommand.Execute("mmxGetGameState");
            }
        }

        private void GetProfileGameStateAsyncResult(Task<string> task)
        {
            // Faulted or cancelled lookups and blank states are dropped, and the page gets no load
            // call.
            if (task.Status == TaskStatus.RanToCompletion)
            {
                if (!string.IsNullOrWhiteSpace(task.Result))
                {
                    if(CallJSCommand != null)
                    {
                        CallJSCommand.Execute(new Tuple<string, string>("mmxLoadGameState", task.Result));
                    }
                }
            }
        }

        public void RefreshModel()
        {
            // An HTML string takes precedence over Source, so a refresh sets only one of the two.
            if (game.HtmlSource != null) {
                HtmlSource = game.HtmlSource;
            }
            else
            {
                Source = game.Source;
            }
            NotifyPropertyChanged(game.Source != null ? nameof(Source): nameof(HtmlSource), true);

            dbService.GetGameStateAsync(game.Id).ContinueWith(GetProfileGameStateAsyncResult);
        }

        public ICommand CloseCommand { get; set; }
        public string HtmlSource { get; set; }
        public string Source { get; set; }
        public ICommand CallJSCommand { get; set; }
        public ICommand CallJSResultCommand { get; private set; }

        protected void NotifyPropertyChanged(string propertyName, bool modelModified = true)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
