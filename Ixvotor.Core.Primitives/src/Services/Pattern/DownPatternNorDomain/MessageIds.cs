namespace Ixvotor.Core.Primitives.Services.Pattern.DownPatternNorDomain
{
    /// <summary>
    /// Message keys of the pattern download (the member name is the key: _10013 is "_10013").
    /// </summary>
    public static class MessageIds
    {
        public const string _10013 = "_10013";
        public const string _10014 = "_10014";
        public const string _10069 = "_10069";
    }
}
