/*
 * Holds compile-time constants: web addresses of a news list, realmlist, patch and delete lists
 * for two game clients, client torrents, the launcher's version file and executable, and an online
 * endpoint, plus a user agent and executable file names.
 */
namespace JalleLor
{
    public static class LauncherConfigs
    {
        public const string launcherNewsFileUrl = "https://teldadex.example/launcher/news.txt";

        /// <summary>
        /// Only the wotlk client has a realmlist address; shadowlands has patch and delete lists
        /// alone.
        /// </summary>
        public const string realmlistURL_wotlk = "https://teldadex.example/launcher/wotlk/realmlist.txt";
        public const string PatchDownloadURL_wotlk = "https://teldadex.example/launcher/wotlk/patches.txt";
        public const string PatchToDelete_wotlk = "https://teldadex.example/launcher/wotlk/delete.txt";

        public const string PatchDownloadURL_shadowlands = "https://teldadex.example/launcher/shadowlands/patches.txt";
        public const string PatchToDelete_shadowlands = "https://teldadex.example/launcher/shadowlands/delete.txt";

        public const string launcherVersionUrl = "https://teldadex.example/launcher/version.txt";
        /// <summary>
        /// Its file name matches launcherExe.
        /// </summary>
        public const string launcherUrl = "https://teldadex.example/launcher/TeldadexLauncher.exe";
        /// <summary>
        /// Utils.GetHTTPStreamReader sends this as the User-Agent header, which a test asserts.
        /// </summary>
        public const string userAgent = "Teldadex Launcher";

        public const string GameClientDownloadTorrentURL_wotlk = "https://teldadex.example/files/wotlk.torrent";
        public const string GameClientDownloadTorrentURL_shadowlands = "https://teldadex.example/files/shadowlands.torrent";

        public const string GeneralOnlineURL = "https://teldadex.example/launcher/online";

        public const string launcherExe = "TeldadexLauncher.exe";
        public const string shadowlandsExe = "Arctium WoW Client Launcher.exe";
        public const string wotlkExe = "Wow.exe";
    }
}
