/*
 * Declares an empty class. The models shown implement ISyncTable instead of deriving from it.
 */
using PropertyChanged;
using SQLite;

namespace Repository.Models.DbModels
{
    public class SyncTable
    {
    }
}
