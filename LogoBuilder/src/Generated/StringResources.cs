// Stand-in for the generated table that hides the program's own strings behind numbers: it names
// each number by itself ("s" and the number) and knows nothing else. See README.md.
namespace Generated
{
    internal static class StringResources
    {
        public static string Get(int number)
        {
            return "s" + number;
        }
    }
}
