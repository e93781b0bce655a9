// Stand-in for Crypto of MqUtilsNET, the maker's utility library, which is not to be had here.
namespace MqUtilsNET
{
    public static class Crypto
    {
        /// <summary>
        /// The stored password's scheme is the maker's and unknown here, so the text is returned as
        /// stored.
        /// </summary>
        public static string Decrypt(string text, string key)
        {
            return text;
        }
    }
}
