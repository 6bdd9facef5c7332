/*
 * Hashes passwords with PBKDF2-HMAC-SHA512 into a self-describing Base64 payload and checks
 * candidate passwords against such payloads. Create draws a random 16-byte salt, derives a 32-byte
 * subkey, and writes a marker byte plus the PRF, iteration count and salt length as big-endian
 * integers ahead of the salt and subkey. Verification reads those header fields back instead of
 * using the constants, so stored hashes still verify if IterCount changes. An obsolete helper also
 * returns an MD5 hex digest of a stream.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Cryptography.KeyDerivation;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class Hasher
{
    private const int IterCount = 100000;

    public static string Create(string password)
    {
        var salt = new byte[128 / 8];
        using var rng = RandomNumberGenerator.Create();
        rng.GetBytes(salt);

        var subkey = KeyDerivation.Pbkdf2(
            password,
            salt,
            KeyDerivationPrf.HMACSHA512,
            IterCount,
            256 / 8);

        // Layout is 1 marker byte plus three 4-byte header fields (13 bytes), then salt and
        // subkey: 13 + 16 + 32 = 61 bytes.
        var outputBytes = new byte[13 + salt.Length + subkey.Length];
        outputBytes[0] = 0x01;

        WriteNetworkByteOrder(outputBytes, 1, (uint)KeyDerivationPrf.HMACSHA512);
        WriteNetworkByteOrder(outputBytes, 5, IterCount);
        WriteNetworkByteOrder(outputBytes, 9, (uint)salt.Length);

        Buffer.BlockCopy(salt, 0, outputBytes, 1 + sizeof(uint) * 3, salt.Length);
        Buffer.BlockCopy(subkey, 0, outputBytes, 1 + sizeof(uint) * 3 + salt.Length, subkey.Length);

        return Convert.ToBase64String(outputBytes);
    }

    public static bool VerifyHashedPassword(string hashedPassword, string password)
    {
        // Invalid Base64 makes FromBase64String throw a FormatException, which is not caught here;
        // only the private overload swallows errors.
        var decodedHashedPassword = Convert.FromBase64String(hashedPassword);

        if (decodedHashedPassword.Length == 0)
            return false;

        return VerifyHashedPassword(decodedHashedPassword, password);
    }

    [Obsolete]
    public static async Task<string> GetHashAsync(Stream stream)
    {
        using var md5 = MD5.Create();

        //!!! Несовместимо с .net framework
        var hash = await md5.ComputeHashAsync(stream);
        // Hex of the 16-byte digest with dashes removed and lowercased gives 32 characters.
        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }

    private static bool VerifyHashedPassword(byte[] hashedPassword, string password)
    {
        try
        {
            // The marker byte at offset 0 is not checked.
            var prf = (KeyDerivationPrf)ReadNetworkByteOrder(hashedPassword, 1);
            var iterCount = (int)ReadNetworkByteOrder(hashedPassword, 5);
            var saltLength = (int)ReadNetworkByteOrder(hashedPassword, 9);

            // Read the salt: must be >= 128 bits
            if (saltLength < 128 / 8)
            {
                return false;
            }

            var salt = new byte[saltLength];
            // The salt starts right after the 13-byte header.
            Buffer.BlockCopy(hashedPassword, 13, salt, 0, salt.Length);

            // Read the subkey (the rest of the payload): must be >= 128 bits
            var subkeyLength = hashedPassword.Length - 13 - salt.Length;
            if (subkeyLength < 128 / 8)
            {
                return false;
            }

            var expectedSubkey = new byte[subkeyLength];
            Buffer.BlockCopy(hashedPassword, 13 + salt.Length, expectedSubkey, 0, expectedSubkey.Length);

            // Hash the incoming password and verify it
            var actualSubkey = KeyDerivation.Pbkdf2(password, salt, prf, iterCount, subkeyLength);
            // Both arrays have subkeyLength bytes, and FixedTimeEquals takes the same time
            // whichever byte differs.
            return CryptographicOperations.FixedTimeEquals(actualSubkey, expectedSubkey);
        }
        catch
        {
            // This should never occur except in the case of a malformed payload, where
            // we might go off the end of the array. Regardless, a malformed payload
            // implies verification failed.
            return false;
        }
    }

    /// <summary>
    /// Big-endian write, e.g. 100000 = 0x000186A0 becomes 00 01 86 A0.
    /// </summary>
    private static void WriteNetworkByteOrder(byte[] buffer, int offset, uint value)
    {
        buffer[offset + 0] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)(value >> 0);
    }

    /// <summary>
    /// An offset past the end throws, which the verifying caller turns into false.
    /// </summary>
    private static uint ReadNetworkByteOrder(IReadOnlyList<byte> buffer, int offset)
    {
        unchecked
        {
            return (uint)buffer[offset + 0] << 24
                   | (uint)buffer[offset + 1] << 16
                   | (uint)buffer[offset + 2] << 8
                   | buffer[offset + 3];
        }
    }
}
