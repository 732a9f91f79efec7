using Calredex.Common.Helpers;
using Newtonsoft.Json;

namespace Calredex.Common.Account
{
    public enum AccountType
    {
        Browser,
        UserNameAndPassword
    }

    /// <summary>
    /// A stored login for one site. Browser is an index into ConstantHelper.Browsers without its
    /// leading "None".
    /// </summary>
    public class UserAccount
    {
        public string Site { get; set; } = string.Empty;
        public AccountType AccountType { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public int Browser { get; set; }
    }

    /// <summary>
    /// Keeps the site accounts as JSON in accounts.json of the app data folder; no file means no
    /// accounts.
    /// </summary>
    public class AccountManager
    {
        private readonly string _appName;
        private List<UserAccount> _accounts = [];

        public AccountManager(string appName)
        {
            _appName = appName;
        }

        public void LoadAccounts()
        {
            string filePath = Path.Combine(DirectoryHelper.AppDataFolder(_appName), "accounts.json");
            _accounts = File.Exists(filePath)
                ? JsonConvert.DeserializeObject<List<UserAccount>>(File.ReadAllText(filePath)) ?? []
                : [];
        }

        /// <summary>
        /// The account whose site is the link's host or a domain above it, or null.
        /// </summary>
        public UserAccount? GetFromUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return null;
            }

            string host = uri.Host.ToLowerInvariant();
            return _accounts.FirstOrDefault(account => !string.IsNullOrEmpty(account.Site)
                && (host == account.Site.ToLowerInvariant() || host.EndsWith("." + account.Site.ToLowerInvariant())));
        }
    }
}
