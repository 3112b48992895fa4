// The stored state every job rests on: AppConfig's Save and Load of the accounts, and the rule
// that an account is its server address and uid together.
using System.Linq;
using dentatsukun.Models;
using Xunit;

namespace dentatsukun.Tests
{
    [Collection("phone")]
    public class AppConfigTests
    {
        [Fact]
        public void SavedAccountsAndTheCurrentOneAreLoadedAgain()
        {
            TestPhone.Fresh();
            var config = AppConfig.getInstance();
            var first = new Account { server_address = "https://localhost:1", uid = "u0000001", user_name = "一郎" };
            var second = new Account { server_address = "https://localhost:1", uid = "u0000002", user_name = "二郎" };
            config.accountList.Add(first);
            config.accountList.Add(second);
            // An account of the old format after the current one: its address in server, no wallpaper.
            config.accountList.Add(new Account { server = new Models.Server { server_address = "https://localhost:2" }, uid = "u0000003", user_name = "三郎" });
            config.currentAccount = new Account { server_address = "https://localhost:1", uid = "u0000002" };
            config.Save();

            TestPhone.ResetConfig();
            var loaded = AppConfig.getInstance();

            Assert.Equal(new[] { "一郎", "二郎", "三郎" }, loaded.accountList.Select(a => a.user_name));
            Assert.Same(loaded.accountList[1], loaded.currentAccount);
            Assert.Equal("#c34e98", loaded.currentAccount.wallPaper.start_color);
            Assert.Equal("https://localhost:2", loaded.accountList[2].server_address);
            Assert.Equal("#c34e98", loaded.accountList[2].wallPaper.start_color);
        }

        [Fact]
        public void AnAccountIsItsServerAddressAndUidTogether()
        {
            Assert.True(new AccountClass("https://a", "1").Equals(new AccountClass("https://a", "1")));
            Assert.False(new AccountClass("https://a", "1").Equals(new AccountClass("https://b", "1")));
            Assert.False(new AccountClass("https://a", "1").Equals(new AccountClass("https://a", "2")));
        }
    }
}
