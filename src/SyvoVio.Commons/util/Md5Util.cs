/*
 * Hashes bytes with MD5 into 32 lowercase hex characters, handy for comparing file contents.
 */
using System;
using System.Security.Cryptography;

namespace SyvoVio.Commons.util
{
    public class Md5Util
    {
        /// <summary>
        /// 内容的MD5，小写十六进制
        /// </summary>
        public static string Md5(byte[] data)
        {
            return Convert.ToHexStringLower(MD5.HashData(data));
        }
    }
}
