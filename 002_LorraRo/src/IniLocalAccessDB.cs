using SQLite;

namespace LorraRo
{
    /// <summary>What AppGlobal.Initialise takes from the local access database: its regions (null when it names none).</summary>
    public class IniLocalAccessDB
    {
        public List<string> regions;
    }

    /// <summary>
    /// The local access database of AppGlobal.Initialise: a database file that comes with the app
    /// (new AppDatabase(path)) and holds the access log (AccessTable), the initialisation lists by
    /// code (Initialisation: CODE, IDX, VALUE) and the regions (Regions: NAME).
    /// </summary>
    public partial class AppDatabase
    {
        readonly string localaccessdbpath;
        SQLiteConnection localaccessdb;

        public AppDatabase(string localaccessdbpath = null)
        {
            this.localaccessdbpath = localaccessdbpath;
        }

        /// <summary>False when the database file is missing or cannot be opened.</summary>
        public bool OpenDb()
        {
            try
            {
                if (!File.Exists(localaccessdbpath)) return false;
                localaccessdb = new SQLiteConnection(localaccessdbpath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, true);
                return true;
            }
            catch (Exception) { return false; }
        }

        public bool ExecuteSql(string sql, params object[] args)
        {
            try { localaccessdb.Execute(sql, args); return true; }
            catch (Exception) { return false; }
        }

        public IniLocalAccessDB GetIniLocalAccessDB()
        {
            List<string> regions = LocalAccessList("SELECT NAME FROM Regions");
            return new IniLocalAccessDB { regions = regions.Count > 0 ? regions : null };
        }

        /// <summary>The values of the initialisation list with this code, in their order; empty when there is none.</summary>
        public List<string> GetInitialisationByCode(string code) => LocalAccessList("SELECT VALUE FROM Initialisation WHERE CODE = ? ORDER BY IDX", code);

        /// <summary>The service client (of the active service server) for the client with this id.</summary>
        public Task<ClientLorraRo> GetClientByID(string id) => Task.FromResult(new ClientLorraRo { id = id });

        /// <summary>
        /// A server file's details as the service server gives them
        /// (ClientLorraRo.GetServerFileDetailsAsync; read as [0] file name, [1] server date,
        /// [3] folder), or a list whose [0] is null when it gives none.
        /// </summary>
        public async Task<List<string>> GetServerFileDetails(string clientid, string name, string code)
        {
            List<string> details = await new ClientLorraRo { id = clientid }.GetServerFileDetailsAsync(name);
            return details != null && details.Count > 3 && !(details[0] ?? "-").StartsWith("-") ? details : new List<string> { null };
        }

        List<string> LocalAccessList(string sql, params object[] args)
        {
            try { return localaccessdb.QueryScalars<string>(sql, args); }
            catch (Exception) { return new List<string>(); }
        }
    }

    public partial class ClientLorraRo
    {
        /// <summary>The id of the client this service client works for (AppGlobal.Initialise).</summary>
        public string id;
    }
}
