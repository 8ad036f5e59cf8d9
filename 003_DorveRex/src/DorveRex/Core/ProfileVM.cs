using System;
namespace DorveRex.Core
{
    public class ProfileVM
    {
        public class EventVM : Cyvimex.Core.EventVM { }
        public ProfileVM(IDBMultiProfileService dbService, Action<Action> uiThreadRunner, ITimer timer) { }
    }
}
