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
}
