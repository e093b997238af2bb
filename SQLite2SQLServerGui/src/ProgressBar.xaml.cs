using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SQLite2SQLServerGui
{
    /// <summary>
    /// Interaction logic for ProgressBar.xaml: runs the copy (SqlCopy) off the UI thread, shows the
    /// table being copied and the share of tables done, and closes when the copy ends.
    /// </summary>
    public partial class ProgressBar : Window
    {
        private const string managerExeName = "ManagementConsoleService.exe";
        private readonly SqlHelper m_sqlServerHelper;
        private readonly SqlHelper m_sqlLiteHelper;
        private readonly string m_connectionStringSqlServer;

        public ProgressBar(SqlHelper i_sqlServerHelper, SqlHelper i_sqlLiteHelper, string i_connectionStringSqlServer)
        {
            m_sqlServerHelper = i_sqlServerHelper;
            m_sqlLiteHelper = i_sqlLiteHelper;
            m_connectionStringSqlServer = i_connectionStringSqlServer;
            InitializeComponent();
            Title = L10N.X("SQLite2SQLServer", "main.gui.windowtitle", CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// The Manager is switched to SQL Server only when the copy succeeded.
        /// </summary>
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            try
            {
                await Task.Run(() =>
                {
                    SqlCopy.Copy(m_sqlServerHelper, m_sqlLiteHelper, states => Dispatcher.Invoke(() =>
                    {
                        ProgressBarCopy.Maximum = states.Count;
                        ProgressBarCopy.Value = states.Values.Count(s => s == Copier.State.Copied);
                        TextBlockTable.Text = states.FirstOrDefault(s => s.Value == Copier.State.Coping).Key;
                    }));
                    SqlCopy.UseSqlServer(managerExeName, m_connectionStringSqlServer);
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            Close();
        }
    }
}
