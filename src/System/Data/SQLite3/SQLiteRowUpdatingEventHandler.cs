/*
 * Handler signature that takes a sender and the common RowUpdatingEventArgs.
 */
using System.Data.Common;

namespace System.Data.SQLite3
{
    public delegate void SQLiteRowUpdatingEventHandler(object sender, RowUpdatingEventArgs e);
}
