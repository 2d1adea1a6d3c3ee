namespace Ixvotor.Core.Globalization
{
    /// <summary>
    /// Message texts. Each text is its key followed by one placeholder for each argument that
    /// callers format into it; a text that callers only use as a key is the key alone.
    /// </summary>
    public static class Resource
    {
        public static string _10006 => "_10006";
        public static string _10007 => "_10007";
        public static string _10008 => "_10008";
        public static string _10009 => "_10009";
        public static string _10040 => "_10040";
        public static string _10160 => "_10160";
        public static string _50023 => "_50023";
        public static string _50024 => "_50024";
        public static string _70002 => "_70002 {0} {1} {2} {3} {4} {5}";
        public static string _70003 => "_70003";
        public static string _70078 => "_70078 {0}";
        public static string _70102 => "_70102 {0}";
        public static string _70103 => "_70103 {0} {1}";
        public static string _70104 => "_70104 {0}";
        public static string _70108 => "_70108 {0} {1}";
        public static string _70130 => "_70130";
    }
}
