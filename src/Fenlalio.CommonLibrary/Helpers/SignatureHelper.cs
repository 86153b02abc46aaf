/*
 * Computes a file's hash and returns it as base64 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Fenlalio.CommonLibrary.Helpers
{
    public static class SignatureHelper
    {
        public enum HashType
        {
            SHA256
        }

        public static string GenerateHashBase64(string filePath, HashType hashType)
        {
            // The enum member's name is passed to HashAlgorithm.Create, so each member must match
            // a name that the crypto configuration knows.
            using (HashAlgorithm algorithm = HashAlgorithm.Create(hashType.ToString()))
            using (FileStream stream = File.OpenRead(filePath))
            {
                return Convert.ToBase64String(algorithm.ComputeHash(stream));
            }
        }
    }
}
