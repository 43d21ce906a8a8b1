/*
 * Values the calling application sets for the whole session; the library only reads them.
 */
namespace melvinix
{
    public static class PubClass
    {
        /// <summary>
        /// The signed-in user's name, written to audit and adjustment rows and used to find the
        /// user's warehouses.
        /// </summary>
        public static string PUserName;
    }
}
