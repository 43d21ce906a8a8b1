/*
 * Enumerations shared with the calling application's screens. MailType is the kind of document a
 * mail screen sends (ISendMailForm.MType); the library names no member of it.
 */
namespace MiraLin.Classes
{
    public static class eNums
    {
        public enum MailType
        {
        }
    }
}
