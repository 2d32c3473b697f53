/*
 * Supplies SQLite connections to callers in both asynchronous and synchronous forms.
 */
using SQLite;

namespace Obbezo.WM.Models.SQLite;

public interface ISQLite {
    SQLiteAsyncConnection GetAsyncConnection();
    SQLiteConnection GetConnection();
}
