/*
 * Option enums for Android notifications: how exactly the delivery time is kept, which of twenty
 * stock icons to show, and the importance level.
 */
namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationExecuteMode : int
    {
        Inexact = 0,
        Exact = 1,
        ExactAndAllowWhileIdle = 2
    }

    public enum NotificationIcon
    {
        Bell = 0,
        Biohazard = 1,
        Clock = 2,
        Cloud = 3,
        Coin = 4,
        Crown = 5,
        Diamond = 6,
        Dollar = 7,
        Event = 8,
        Gear = 9,
        Heart = 10,
        Message = 11,
        Power = 12,
        Return = 13,
        Save = 14,
        Search = 15,
        Skull = 16,
        Star = 17,
        Sync = 18,
        Wrench = 19
    }

    public enum NotificationImportance : int
    {
        /// <summary>
        /// Unspecified sits at -1000, far outside the 0 to 5 scale of the other levels.
        /// </summary>
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }
}
