namespace Ixvotor.Core.Globalization
{
    /// <summary>
    /// Message keys by message id (MSGID10005 is the key "_10005").
    /// </summary>
    public static class MessageDictionaryKeyHandler
    {
        public const string MSGID10005 = "_10005";
        public const string MSGID10030 = "_10030";
        public const string MSGID70094 = "_70094";
        public const string MSGID70115 = "_70115";
    }
}
