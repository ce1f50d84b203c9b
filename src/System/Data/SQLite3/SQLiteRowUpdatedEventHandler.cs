/*
 * Handler signature that takes a sender and the common RowUpdatedEventArgs.
 */
using System.Data.Common;

namespace System.Data.SQLite3
{
    public delegate void SQLiteRowUpdatedEventHandler(object sender, RowUpdatedEventArgs e);
}
