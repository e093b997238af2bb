using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Account.Model;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Manager.Tests
{
	/// <summary>
	/// The directory server's answer for the LDAP sign-in test: one user, password "pw", in the group McAdmins.
	/// </summary>
	public class DirectoryUserForTest : ILdapUser
	{
		public IEnumerable<string> Groups { get; private set; } = new string[0];

		public bool SignIn(LdapServerSettings i_settings, string i_domain, string i_username, string i_password)
		{
			if (i_password != "pw") throw new System.UnauthorizedAccessException("invalid credentials");
			Groups = new[] { "CN=McAdmins,DC=corp", "McAdmins" };
			return i_domain == "CORP" && i_username == "carol";
		}
	}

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
		public void LdapUserGetsRolesOfItsGroupsAndStaysOutOfTheUserList()
		{
			using (var config = new LocalConfigProvider())
			{
				config.SetConfigJ(LdapSettings.Owner, LdapSettings.Key, new LdapServerSettings
				{
					EnableLDAPUserLogin = true, ServerAddress = "127.0.0.1", AdminGroups = new[] { "mcadmins" }, UserGroups = new[] { "Staff" }
				});
			}
			using (var account = new AccountProvider(typeof(DirectoryUserForTest)))
			{
				Assert.Null(account.Authenticate("CORP\\carol", "bad"));
				var user = account.Authenticate("CORP\\carol", "pw");
				Assert.Equal(new[] { "Admin" }, user.Roles);
				Assert.True(user.AnyRegion);
				Assert.DoesNotContain(account.GetUsers(), u => u.Username == "CORP\\carol");
				Assert.Throws<System.InvalidOperationException>(() => account.ResetPassword(user, "x"));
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
