namespace MD5
{
    /// <summary>
    /// MD5 of a string's UTF-8 bytes as upper-case hex without dashes; the platform's MD5 does the hashing.
    /// </summary>
    internal static class MD5Core
    {
        internal static string GetHashString(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
                return System.BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }
}
