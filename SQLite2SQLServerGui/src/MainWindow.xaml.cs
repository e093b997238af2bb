/*
 * Runs the SQLite-to-SQL Server migration from a form. The constructor reads the service
 * executable's configuration into providerName and ConnectionStringSqlLite, and shows the form
 * only when the provider is SQLite. The connect handler then opens, or first recreates, the target
 * database, and OpenDbConnection stores its connection string in ConnectionStringSqlServer. On the
 * local machine with Windows authentication it also grants the system account access through
 * sqlcmd. It then stops the manager service and hands helpers for both databases to the
 * ProgressBar dialog. One SqlSetting instance, set as DataContext of both radio groups, carries
 * the database and authentication choices between handlers.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils.SQLite;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using System.Windows;

namespace SQLite2SQLServerGui
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read once when the type is first used; every L10N lookup in this class uses this culture
        /// name.
        /// </summary>
        private static readonly string localeName = CultureInfo.CurrentCulture.Name;
        private string windowTitle = L10N.X(resName, "main.gui.windowtitle", localeName);

        public MainWindow()
        {
            // Must run before HasProviderName and IsUsingSQLite, because it is the only place
            // providerName is assigned.
            LoadDefaultConnStr();
            // An empty provider covers a missing DefaultConnection entry and any exception
            // swallowed while loading the configuration.
            if (!HasProviderName())
            {
                System.Windows.MessageBox.Show(L10N.X(resName, "main.error.exefile.notfound", localeName), windowTitle,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
                return;
            }
            // Any provider other than the SQLite one, for example SqlClient, means there is
            // nothing to migrate.
            if (!IsUsingSQLite())
            {
                MessageBox.Show(L10N.X(resName, "main.info.migration.unnecesary", localeName), windowTitle,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Close();
            }
            // The localization below must come after InitializeComponent, because the named
            // controls are only created there.
            InitializeComponent();

            // apply localization
            Title = windowTitle;
            TextBlockDatabaseType.Text = L10N.X(resName, "main.gui.textblock.database", localeName);
            RadioButtonExisting.Content = L10N.X(resName, "main.gui.radiobutton.existing", localeName);
            RadioButtonCreate.Content = L10N.X(resName, "main.gui.radiobutton.create", localeName);
            TextBlockServer.Text = L10N.X(resName, "main.gui.textblock.server", localeName);
            TextBlockInstance.Text = L10N.X(resName, "main.gui.textblock.instance", localeName);
            TextBlockDatabase.Text = L10N.X(resName, "main.gui.textblock.database", localeName);
            TextBlockAuth.Text = L10N.X(resName, "main.gui.textblock.auth", localeName);
            RadioButtonWindows.Content = L10N.X(resName, "main.gui.radiobutton.windows", localeName);
            RadioButtonSql.Content = L10N.X(resName, "main.gui.radiobutton.sql", localeName);
            TextBlockUser.Text = L10N.X(resName, "main.gui.textblock.user", localeName);
            TextBlockPass.Text = L10N.X(resName, "main.gui.textblock.pass", localeName);
            Button_Connect.Content = L10N.X(resName, "main.gui.button.connect", localeName);
            Button_Cancel.Content = L10N.X(resName, "main.gui.button.cancel", localeName);

            // This single instance is read back later by casting DataContext, so both radio groups
            // must keep sharing it.
            SqlSetting setting = new SqlSetting();
            RadioButton_DBType.DataContext = setting;
            RadioButton_AuthType.DataContext = setting;
            // DBType changes only through these Checked handlers; until one fires it keeps the
            // enum's default value.
            RadioButtonExisting.Checked += (s, e) => setting.DBType = DBEnum.existing;
            RadioButtonCreate.Checked += (s, e) => setting.DBType = DBEnum.create;
        }

        private const string managerExeName = "ManagementConsoleService.exe";
        private const string managerServiceName = "Management Console Manager";
        private const string providerSQLite = "System.Data.SQLite";
        private const string providerSQLServer = "System.Data.SqlClient";
        private string providerName;
        /// <summary>
        /// Assigned only when the configured provider is SQLite.
        /// </summary>
        private string ConnectionStringSqlLite;
        /// <summary>
        /// Set by OpenDbConnection before it opens the connection, so ConnectButton_Click must call
        /// that first.
        /// </summary>
        private string ConnectionStringSqlServer;
        private const string resName = "SQLite2SQLServer";

        /// <summary>
        /// Any failure is ignored here and leaves providerName null, which HasProviderName then
        /// reports to the user.
        /// </summary>
        private void LoadDefaultConnStr()
        {
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(managerExeName);

                ConnectionStringSettings settings = config.ConnectionStrings.ConnectionStrings["DefaultConnection"];
                if (settings != null)
                {
                    providerName = settings.ProviderName;
                    if (providerName == providerSQLite)
                        ConnectionStringSqlLite = settings.ConnectionString;
                }
            }
            catch (Exception)
            {
            }
        }

        private bool HasProviderName()
        {
            if (providerName == "" || providerName == null)
                return false;
            return true;
        }

        private bool IsUsingSQLite()
        {
            if (providerName == providerSQLite)
                return true;
            return false;
        }

        /// <summary>
        /// Shared by both authentication radio buttons; the sender decides the mode. Windows
        /// authentication disables the credential fields, because the connection strings ignore
        /// them in that mode.
        /// </summary>
        private void RadioButton_windows_CheckChanged(object sender, RoutedEventArgs e)
        {
            SqlSetting setting = RadioButton_AuthType.DataContext as SqlSetting;
            setting.AuthType = sender == RadioButtonWindows ? AuthEnum.windows : AuthEnum.sql;
            if (setting.AuthType == AuthEnum.windows)
            {
                textBox_Username.IsEnabled = false;
                PasswordBox.IsEnabled = false;
            }
            else
            {
                textBox_Username.IsEnabled = true;
                PasswordBox.IsEnabled = true;
            }
        }

        /// <summary>
        /// Buttons stay disabled while the steps run, and every early return re-enables them. The
        /// order is: open or create the database, grant access locally, confirm, stop the service,
        /// check for existing data, then migrate.
        /// </summary>
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            // Runs before the local grant, so in create mode the database already exists when
            // AddLocalsystemUser issues USE on it.
            SqlConnection connection = OpenDbConnection();
            string serverName = textBox_Server.Text;
            AuthEnum authEnum = (RadioButton_AuthType.DataContext as SqlSetting).AuthType;
            // "localhost" is matched in any letter case, but the machine name only matches
            // exactly.
            if (serverName.ToLowerInvariant() == "localhost" || serverName == Environment.MachineName)
            {
                if (authEnum == AuthEnum.windows && !AddLocalsystemUser())
                {
                    MessageBox.Show(L10N.X(resName, "main.error.add.localsystem", localeName), windowTitle,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    EnableButtons();
                    return;
                }
            }
            try
            {
                if (connection != null)
                {
                    if (MessageBox.Show(L10N.X(resName, "main.info.connect.db", localeName), windowTitle,
                        MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                    {
                        EnableButtons();
                        return;
                    }
                }
                else
                {
                    MessageBox.Show(L10N.X(resName, "main.error.connect.db", localeName), windowTitle,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    EnableButtons();
                    return;
                }
                // Matched on the exact service name; FirstOrDefault yields null when no such
                // service is installed.
                ServiceController managerService = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == managerServiceName);
                if (managerService == null)
                {
                    MessageBox.Show(L10N.X(resName, "main.error.service.notfound", localeName), windowTitle,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    EnableButtons();
                    return;
                }
                // The service is stopped before migrating. WaitForStatus has no timeout, so the UI
                // thread blocks until the service reports Stopped.
                if (managerService.CanStop)
                {
                    managerService.Stop();
                    managerService.WaitForStatus(ServiceControllerStatus.Stopped);
                }

                SqlHelper sqlServerHelper = new SqlHelper(new SystemDataSqlClientFactory(ConnectionStringSqlServer));
                SqlHelper sqlLiteHelper = new SqlHelper(new SystemDataSQLiteFactory(ConnectionStringSqlLite));
                // A SYS_Versions table marks the target as already holding data. Because of the
                // short-circuit &&, the overwrite prompt appears only when that table exists.
                if (sqlServerHelper.TableExists("SYS_Versions") && MessageBox.Show(L10N.X(resName, "main.info.delete.db", localeName), windowTitle,
                    MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                {
                    // Restarts the service only if it is stopped or stopping; if CanStop was false
                    // it was never stopped and is left alone.
                    if (managerService.Status.Equals(ServiceControllerStatus.Stopped) || managerService.Status.Equals(ServiceControllerStatus.StopPending))
                    {
                        managerService.Start();
                        managerService.WaitForStatus(ServiceControllerStatus.Running);
                    }
                    EnableButtons();
                    return;
                }

                // ShowDialog blocks until the dialog closes, so the finished message appears only
                // after the dialog is dismissed.
                ProgressBar progressBar = new ProgressBar(sqlServerHelper, sqlLiteHelper, ConnectionStringSqlServer);
                progressBar.Owner = GetWindow(this);
                progressBar.ShowDialog();

                MessageBox.Show(L10N.X(resName, "main.info.finished", localeName), windowTitle,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

                Close();
            }
            catch (Exception ex)
            {
                // Shows the full exception text, including the stack trace.
                MessageBox.Show(ex.ToString(), windowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            EnableButtons();
        }

        private void EnableButtons(bool enable = true)
        {
            Button_Cancel.IsEnabled = enable;
            Button_Connect.IsEnabled = enable;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns an open connection to the target database, or null on any failure. In create
        /// mode it first connects to master to drop and recreate the database.
        /// </summary>
        private SqlConnection OpenDbConnection()
        {
            try
            {
                if ((RadioButton_DBType.DataContext as SqlSetting).DBType == DBEnum.create)
                {
                    // CreateDb catches its own errors, so a failed create still continues to the
                    // attempt to open the target database.
                    SqlConnection sqlMaster = new SqlConnection(StringSqlClientMaster());
                    sqlMaster.Open();
                    CreateDb(sqlMaster);
                    sqlMaster.Close();
                }
                ConnectionStringSqlServer = StringSqlClientDb();
                SqlConnection sqlDb = new SqlConnection(ConnectionStringSqlServer);
                sqlDb.Open();
                return sqlDb;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string StringSqlClientMaster()
        {
            string server = textBox_Server.Text;
            string instance = textBox_Instance.Text;
            AuthEnum authEnum = (RadioButton_AuthType.DataContext as SqlSetting).AuthType;
            string user = textBox_Username.Text;
            string password = PasswordBox.Password;

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            // For example, server "localhost" and instance "SQLEXPRESS" give the data source
            // "localhost\SQLEXPRESS".
            builder.DataSource = $"{server}\\{instance}";
            builder.InitialCatalog = "master";
            if (authEnum == AuthEnum.windows)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = user;
                builder.Password = password;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Builds the same string as StringSqlClientMaster, but with the user's database as the
        /// initial catalog.
        /// </summary>
        private string StringSqlClientDb()
        {
            string server = textBox_Server.Text;
            string instance = textBox_Instance.Text;
            string db = textBox_Db.Text;
            AuthEnum authEnum = (RadioButton_AuthType.DataContext as SqlSetting).AuthType;
            string user = textBox_Username.Text;
            string password = PasswordBox.Password;

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = $"{server}\\{instance}";
            builder.InitialCatalog = db;
            if (authEnum == AuthEnum.windows)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = user;
                builder.Password = password;
            }
            return builder.ConnectionString;
        }

        private void CreateDb(SqlConnection connection)
        {
            string db = textBox_Db.Text;
            // Doubles any closing bracket so the name stays one identifier; for example, my]db
            // becomes [my]]db]. The existence check uses the raw name through @name instead.
            string quotedDb = "[" + db.Replace("]", "]]") + "]";
            // SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions, so the DROP does not
            // fail on open connections.
            string sql = @"IF EXISTS(SELECT * FROM sys.databases WHERE name=@name)
BEGIN
    ALTER DATABASE " + quotedDb + @" SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
    DROP DATABASE " + quotedDb + @";
END
CREATE DATABASE " + quotedDb + @";
";
            SqlCommand command = new SqlCommand(sql, connection);
            command.Parameters.AddWithValue("@name", db);
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                MessageBox.Show(L10N.X(resName, "main.error.create.db", localeName), windowTitle,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns true only when sqlcmd exits with code 0; -b makes a SQL error produce a nonzero
        /// code, and -E connects with the current Windows account. Names containing a double quote
        /// are rejected because the script sits inside a double-quoted -Q argument, and an instance
        /// with whitespace would split the -S argument.
        /// </summary>
        private bool AddLocalsystemUser()
        {
            string db = textBox_Db.Text;
            string instance = textBox_Instance.Text;
            if (db.Contains("\"") || instance.Contains("\"") || instance.Any(char.IsWhiteSpace))
                return false;
            string quotedDb = "[" + db.Replace("]", "]]") + "]";
            // Drops any existing localSystem user first, so repeated runs recreate it instead of
            // failing on a duplicate.
            string sql = @"USE " + quotedDb + @";
IF EXISTS(SELECT * FROM sys.database_principals WHERE name='localSystem')
  BEGIN
    DROP USER [localSystem];
  END
CREATE USER localSystem FOR LOGIN [NT AUTHORITY\SYSTEM];
EXEC sp_addrolemember N'db_owner', N'localSystem';
";
            try
            {
                int ec = 0;
                // The default instance MSSQLSERVER is addressed as plain localhost; any other
                // instance is addressed as localhost\instance.
                if (instance.Equals("MSSQLSERVER", StringComparison.InvariantCultureIgnoreCase))
                    ec = ExecuteProcess("sqlcmd", $"-S localhost -E -b -Q \"{sql}\"");
                else
                    ec = ExecuteProcess("sqlcmd", $"-S localhost\\{instance} -E -b -Q \"{sql}\"");
                if (ec != 0)
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Blocks until the process exits and returns its exit code. A failure to start throws, and
        /// AddLocalsystemUser turns that into false.
        /// </summary>
        private static int ExecuteProcess(string fileName, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo()
            {
                Verb = "RunAs",
                FileName = fileName,
                Arguments = arguments,
                CreateNoWindow = true,
                UseShellExecute = false
            });

            process.WaitForExit();

            return process.ExitCode;
        }
    }
}
