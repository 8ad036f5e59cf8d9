/*
 * Twelve buttons with implicit values 0 to 11. Inserting a member shifts every later value.
 */
namespace DorveRex.Core
{
    public enum ProfileScreenModulesBarButton
    {
        CalendarButton,
        GalleryButton,
        GuestBookButton,
        QuickAddButton,
        VideoCallButton,
        AVStreamButton,
        GamesButton,
        CommunicationLogButton,
        MenuButton,
        WeatherButton,
        InfoCardsButton,
        LifeStoryButton
    }
}
