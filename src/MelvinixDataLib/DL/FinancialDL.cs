/*
 * Writes a customer journal row's running balance back, as the statement routines work it out.
 * Each call returns whether a row with that key was found.
 */
namespace MelvinixDataLib
{
    public static class FinancialDL
    {
        public static bool UpdateCustomerJournalBalance(int JournalKey, double Balance)
        {
            using (var db = new MelvinixDataContext())
                return db.ExecuteCommand("UPDATE Journal SET Balance = {0} WHERE JournalKey = {1}", Balance, JournalKey) > 0;
        }

        public static bool UpdateCustomerLegalJournalBalance(int JournalKey, double Balance)
        {
            using (var db = new MelvinixDataContext())
                return db.ExecuteCommand("UPDATE JournalLegal SET Balance = {0} WHERE JournalKey = {1}", Balance, JournalKey) > 0;
        }
    }
}
