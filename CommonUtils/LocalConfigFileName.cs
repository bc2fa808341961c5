/*
 * Supplies four fixed strings as public static fields; they are not readonly, so any code can
 * reassign them at run time.
 */
namespace CommonUtils
{
    public static class LocalConfigFileName
    {
        public static string CustomCode = "cusejqsdzss";
        public static string HttpConfig = "htobetqaaz";
        public static string MacMachineNumConfig = "manusswtimhz";
        public static string LatestVersion = "veraoktqsd";
    }
}
