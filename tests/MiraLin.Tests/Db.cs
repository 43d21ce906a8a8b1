using MelvinixDataLib;

// The tests share one database, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MiraLin.Tests
{
    static class Db
    {
        /// <summary>Empties the named tables, so a test starts from and leaves behind no rows.</summary>
        public static void Clear(params string[] tables)
        {
            using (var db = new MelvinixDataContext())
                foreach (var table in tables)
                    db.ExecuteCommand("DELETE FROM [" + table + "]");
        }

        /// <summary>Runs one command, its {0} placeholders taking args as parameters.</summary>
        public static void Exec(string sql, params object[] args)
        {
            using (var db = new MelvinixDataContext())
                db.ExecuteCommand(sql, args);
        }
    }
}
