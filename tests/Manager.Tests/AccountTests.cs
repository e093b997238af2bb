using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Account.Model;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Manager.Tests
{
	public class AccountTests
	{
		[Fact]
		public void FirstAdminIsCreatedSignsInAndKeepsPreferences()
		{
			using (var account = new AccountProvider())
			{
				var admin = account.AddUser(new NewUser
				{
					UserName = "Administrator",
					Password = "Adm1n-pass",
					Roles = new[] { "Admin" },
					SProfiles = new Dictionary<string, string> { { "email", "admin@example.com" } }
				});
				Assert.NotNull(admin);
				Assert.Null(account.AddUser(new NewUser { UserName = "administrator", Password = "x" }));

				var user = account.Authenticate("Administrator", "Adm1n-pass");
				Assert.Equal(admin.UserId, user.UserId);
				Assert.Equal(new[] { "Admin" }, user.Roles);
				Assert.Equal("admin@example.com", user.SProfiles["email"]);
				Assert.Null(account.Authenticate("Administrator", "wrong"));

				account.SetUserPreference(admin.UserId, "@disabled-functions", new[] { "maps" });
				Assert.Equal(new[] { "maps" }, account.GetUserPreference<string[]>(admin.UserId, "@disabled-functions"));
			}
		}

		[Fact]
		public void WrongPasswordsLockTheAccountUntilUnlocked()
		{
			new LockoutPolicy { Threshold = 2, Duration = 5 }.Save();
			try
			{
				using (var account = new AccountProvider())
				{
					var id = account.AddUser(new NewUser { UserName = "locky", Password = "Right-pass1", Roles = new[] { "User" } }).UserId;
					Assert.Null(account.Authenticate("locky", "bad"));
					Assert.False(account.IsLocked(id));
					Assert.Null(account.Authenticate("locky", "bad"));
					Assert.True(account.IsLocked("locky"));
					Assert.Null(account.Authenticate("locky", "Right-pass1"));
					account.Unlock(id);
					Assert.NotNull(account.Authenticate("locky", "Right-pass1"));
				}
			}
			finally
			{
				new LockoutPolicy { Threshold = 0 }.Save();
			}
		}

		[Fact]
		public void PasswordPolicyAndResetTicket()
		{
			new PasswordSettings { MinLength = 8, Restrictions = PasswordSettings.Characters.MoreThan3 | PasswordSettings.Characters.NotContain }.Save();
			var rules = PasswordSettings.Load();
			Assert.True(rules.Verify("alice", "Abcdef1!"));
			Assert.False(rules.Verify("alice", "abcdefg1"));
			Assert.False(rules.Verify("alice", "xALICE1!x"));
			Assert.False(rules.Verify("alice", "Ab1!"));

			using (var account = new AccountProvider())
			{
				var user = account.AddUser(new NewUser { UserName = "alice", Password = "Old-pass1", Roles = new[] { "Manager" } });
				var ticket = account.CreatePasswordResetTicket("alice");
				Assert.True(account.ResetPassword(user.UserId, "New-pass1", ticket));
				Assert.False(account.ResetPassword(user.UserId, "Other-pass1", ticket));
				Assert.NotNull(account.Authenticate("alice", "New-pass1"));
			}
		}
	}
}
