/*
 * Keeps offline logon data as salted PBKDF2 hashes, one text line per user, in a file under local
 * application data. SavePasswordInFile draws a fresh 16-byte salt, hashes through the injected
 * IHashEngine and rewrites the whole file with that user's earlier line replaced. CheckPassword
 * finds the user's line and recomputes the hash with the stored salt. The same engine with the
 * same parameters must be used on both sides, or no stored entry will match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Ixdalin.Vms.Shared.Cryptography;

namespace Ixdalin.Vms.Shared.Cryptography
{
    public interface IHashEngine
    {
        byte[] ComputeHash(string password, byte[] salt);
    }

    /// <summary>PBKDF2 with SHA-256.</summary>
    public class Pbkdf2HashEngine : IHashEngine
    {
        public byte[] ComputeHash(string password, byte[] salt)
        {
            // Uses 10000 iterations and a 32-byte output, and a null password hashes like an empty
            // one. Changing either number makes every stored hash unmatchable.
            using (var kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password ?? string.Empty), salt, 10000, HashAlgorithmName.SHA256))
            {
                return kdf.GetBytes(32);
            }
        }
    }
}

namespace Ixdalin.HostApplication.Api.OfflineAuthenticationData
{
    public static class OfflineAuthenticationDataFilenameProvider
    {
        public static string GetFilename()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Ixdalin", "VMS", "OfflineAuthenticationData.dat");
        }
    }

    /// <summary>The offline password file: one line per user, "user id;salt;hash" (base64), no plain passwords.</summary>
    public class FileSavePwHelper
    {
        private readonly string filename;
        private readonly IHashEngine hashEngine;

        public FileSavePwHelper(string filename, IHashEngine hashEngine)
        {
            this.filename = filename;
            this.hashEngine = hashEngine;
        }

        public void SavePasswordInFile(Guid userId, SecureString password)
        {
            // A new random salt on each save, so equal passwords still give different stored
            // hashes.
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            var hash = hashEngine.ComputeHash(new NetworkCredential(string.Empty, password).Password, salt);
            // Lines that start with the user's Guid and a semicolon are dropped, so each user
            // keeps a single line, and the new line is appended at the end.
            var lines = ReadLines().Where(l => !l.StartsWith(userId + ";", StringComparison.Ordinal)).ToList();
            lines.Add(string.Join(";", userId, Convert.ToBase64String(salt), Convert.ToBase64String(hash)));
            // Creates the folder on the first save. WriteAllLines then replaces the file's whole
            // content.
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            File.WriteAllLines(filename, lines);
        }

        /// <summary>False when the user has no entry or the password does not match it.</summary>
        public bool CheckPassword(Guid userId, string password)
        {
            // Lines that do not split into exactly three parts are skipped. Guid.ToString gives
            // the same format that string.Join wrote when saving.
            var parts = ReadLines().Select(l => l.Split(';')).FirstOrDefault(p => p.Length == 3 && p[0] == userId.ToString());
            if (parts == null)
            {
                return false;
            }

            var hash = hashEngine.ComputeHash(password, Convert.FromBase64String(parts[1]));
            // A stored hash of another length never matches.
            return hash.SequenceEqual(Convert.FromBase64String(parts[2]));
        }

        private IEnumerable<string> ReadLines()
        {
            return File.Exists(filename) ? File.ReadAllLines(filename) : new string[0];
        }
    }
}
