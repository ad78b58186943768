// Stand-in for System.Data.SQLite's SQLiteDataAdapter: the framework's DbDataAdapter over the
// stand-in's SQLiteCommand.
using System.Data.Common;

namespace System.Data.SQLite
{
    public sealed class SQLiteDataAdapter : DbDataAdapter
    {
        public event EventHandler<RowUpdatingEventArgs> RowUpdating;
        public event EventHandler<RowUpdatedEventArgs> RowUpdated;

        public SQLiteDataAdapter()
        {
        }

        public SQLiteDataAdapter(SQLiteCommand command)
        {
            SelectCommand = command;
        }

        public SQLiteDataAdapter(string commandText, SQLiteConnection connection)
            : this(new SQLiteCommand(commandText, connection))
        {
        }

        public new SQLiteCommand SelectCommand
        {
            get { return (SQLiteCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        public new SQLiteCommand InsertCommand
        {
            get { return (SQLiteCommand)base.InsertCommand; }
            set { base.InsertCommand = value; }
        }

        public new SQLiteCommand UpdateCommand
        {
            get { return (SQLiteCommand)base.UpdateCommand; }
            set { base.UpdateCommand = value; }
        }

        public new SQLiteCommand DeleteCommand
        {
            get { return (SQLiteCommand)base.DeleteCommand; }
            set { base.DeleteCommand = value; }
        }

        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            RowUpdating?.Invoke(this, value);
        }

        protected override void OnRowUpdated(RowUpdatedEventArgs value)
        {
            RowUpdated?.Invoke(this, value);
        }
    }
}
