/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the 16-byte digest as 32 lowercase
 * hexadecimal characters.
 */
using System;
using System.Text;
using System.Security.Cryptography;


[UnityEngine.NotConvertedAttribute]
public static class MD5Wrapper {

    public static string Md5Sum(string strToEncrypt)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);
        // hash bytes
        byte[] hashBytes;
        using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
        {
            hashBytes = md5.ComputeHash(bytes);
        }
        // Convert the hash bytes to a string (base 16)
        string hashString = string.Empty;
        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Base-16 conversion drops a leading zero, so 0x0A becomes "a" and is padded to "0a".
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }
}
