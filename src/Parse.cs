/*
 * Lenient number parsing in the current culture: text that is not a number gives 0.
 */
namespace MiraLin
{
    public static class Parse
    {
        public static double ParseDouble(string Value)
        {
            double result;
            return double.TryParse(Value, out result) ? result : 0;
        }

        public static int ParseInt(string Value)
        {
            int result;
            return int.TryParse(Value, out result) ? result : 0;
        }
    }
}
