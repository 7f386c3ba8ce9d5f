/// <summary>
/// Integer game ids used by the watcher and the folder lookups, plus Steam app id strings. The GTA5
/// app id reuses RDR2's.
/// </summary>
public class GameConstance
{
    public static int GAME_NONE = 0;
    public static int GAME_CYBERPUNK = 1;
    public static int GAME_FORZA = 2;
    public static int GAME_RDR2 = 3;
    public static int GAME_GTA5 = 4;
    public static string STEAM_GAME_CYBERPUNK_APP_ID = "1091500";
    public static string STEAM_GAME_FORZA_APP_ID = "1551360";
    public static string STEAM_GAME_RDR2_APP_ID = "1174180";
    public static string STEAM_GAME_GTA5_APP_ID = STEAM_GAME_RDR2_APP_ID; //替代Rdr2
}
