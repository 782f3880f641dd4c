public enum VRUI_LAYER
{
    UNDEFINED       = 9999,
    GAME_MENU       =    0,
    GAME_LOW        =   10,
    GAME_MED        =   20,
    GAME_HIGH       =   30,
    GAME_VERYHIGH   =   40,
    DEFAULT         =   99,
    DISABLED        =   -1,
    PRIORITY_ALL    = -100, // a dialog: below every other layer
    /// <summary>
    /// MENU and NA share value 0 with GAME_MENU and compare equal to it.
    /// </summary>
    MENU            = GAME_MENU,
    NA              = GAME_MENU, // highest layer the default IO may have
    VIEWPORT_ANY    =   50, // the world: above every GAME_* panel
    OVERLAY         =  100, // nothing open: above DEFAULT, so no effect
    /// <summary>
    /// NONE and OVERLAY are both 100 and cannot be told apart.
    /// </summary>
    NONE            =  100,
}
