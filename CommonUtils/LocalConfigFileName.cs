/*
 * Holds four string values in non-readonly static fields, so any caller can reassign them.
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
