/*
 * A plain data record for one entry of the local game list: each private field backs a public
 * get/set property with no logic. GameUtils.GetOnlyLocalGamePath deserializes an array of these
 * from JSON with Newtonsoft, which fills the public properties by name, and reads only GameId and
 * GamePath. The other properties just hold names, paths, version strings and similar values.
 */
namespace DualSenseUDP 
{
    public class GameListTriggerModel {
        /// <summary>
        /// Kept apart from gameId: only GameId is compared with the GameConstance ids.
        /// </summary>
        private int id;
        private int gameId;
        private int modStartType;
        private string gameName;
        private string imagePath; //banner图
        private string imageFullPath;
        private string gamePath; //游戏路径
        private string modDownLoadUrl; //MOD下载路径
        private string versionName; //配置文件名字
        private string version; //MOD最新版本号
        private string steamGameName;   //steam自动启动执行文件目录
        private string processGameName;  //steam自动启动执行文件进程名
        private string modName;  //mod名称
        private string exeName;  
        public string ExeName
        {
            get { return exeName; }
            set { exeName = value; }
        }

        public string ProcessGameName
        {
            get { return processGameName; }
            set { processGameName = value; }
        }

        public string ModName
        {
            get { return modName; }
            set { modName = value; }
        }

        /// <summary>
        /// GetOnlyLocalGamePath compares this with GameConstance ids such as GAME_CYBERPUNK.
        /// </summary>
        public int GameId
        {
            get { return gameId; }
            set { gameId = value; }
        }

        public string SteamGameName
        {
            get { return steamGameName; }
            set { steamGameName = value; }
        }

        public string VersionName
        {
            get { return versionName; }
            set { versionName = value; }
        }

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public int ModStartType
        {
            get { return modStartType; }
            set { modStartType = value; }
        }

        public string ModDownLoadUrl
        {
            get { return modDownLoadUrl; }
            set { modDownLoadUrl = value; }
        }

        /// <summary>
        /// Null or empty here makes GetSteamGamePath fall back to scanning the Steam libraries.
        /// </summary>
        public string GamePath
        {
            get { return gamePath; }
            set { gamePath = value; }
        }
     
            
        public string ImagePath
        {
            get { return imagePath; }
            set { imagePath = value; }
        }

        public string ImageFullPath
        {
            get { return imageFullPath; }
            set { imageFullPath = value; }
        }

        public string GameName
        {
            get { return gameName; }
            set { gameName = value; }
        }
        
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
    }

}
