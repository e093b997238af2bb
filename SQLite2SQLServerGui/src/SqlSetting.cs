/*
 * Holds the database and authentication choices shared by the main window's radio groups, plus
 * server and instance values that notify bindings when set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SQLite2SQLServerGui
{
    public class SqlSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-properties, so setting DBType or AuthType raises no PropertyChanged event.
        /// </summary>
        public DBEnum DBType { get; set; }
        public AuthEnum AuthType { get; set; }

        private string server;
        public string Server
        {
            get { return server; }
            set { SetProperty(ref server, value); }
        }

        private string instance;
        public string Instance
        {
            get { return instance; }
            set { SetProperty(ref instance, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event on every set, even when the value is unchanged; CallerMemberName
        /// supplies the property name.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
