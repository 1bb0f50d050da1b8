/*
 * Returns the MD5 hash of a string's UTF-8 bytes as 32 lowercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

public class MD5Tool
{
    public static string md5(string strToEncrypt)
    {
        byte[] bytes = new UTF8Encoding().GetBytes(strToEncrypt);
        
        byte[] hashBytes = new MD5CryptoServiceProvider().ComputeHash(bytes);
        
        string hashString = "";
        
        for (int i = 0; i < hashBytes.Length; i++)
        {
            // PadLeft keeps each byte at two characters: 10 becomes "0a", not "a".
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
        
        return hashString.PadLeft(32, '0');
    }
}
