/*
 * Reads, writes, deletes and archives the files of the database directory. It switches between
 * plain ".dat" files and AES-encrypted ".enc" files according to the settings' encryption flag.
 * Database files are encrypted as one Base64 block holding every line. Files whose names start
 * with "update-" hold one Base64 ciphertext per line, which lets new lines be appended. EncryptDb
 * and DecryptDb convert a whole directory between the two forms and delete a source file only
 * after its counterpart has been written. Restoring a zip backup extracts under the database
 * directory and then sets the encryption flag to match the files restored. Password hashes come in
 * a salted PBKDF2 form and an older unsalted SHA-256 form, and IsPasswordHash checks both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Security.Cryptography;

namespace draterel.util
{
    /// <summary>
    /// utilities for file related operations
    /// 
    /// here, encrypt harm much less than good
    /// because passcode or requested response from user are known to hacker
    /// so decryption key is known 
    /// to minimum level preserving confidentiality,
    /// encrypt key and IV are hardcoded in source
    /// 
    /// </summary>
    public class Tcfile
    {
        private static readonly string TAG = "Tcfile";

        /* operations of write database */

        public static byte[] aesKey = Encoding.ASCII.GetBytes("PLACEHOLDER_KEY_32_BYTES_LONG!!!");
                                                // 16byte x 2 = 32byte = 256bit
        public static byte[] ivarr = Encoding.ASCII.GetBytes("PLACEHOLDER_IV16"); // 128bit = 16byte
        
        /// <summary>
        /// With encryption on, the lines go as one ciphertext to the ".enc" path and the ".dat"
        /// file is left alone. With it off, the plain file is overwritten.
        /// </summary>
        public static void WriteDbFile(String fpath, List<String> lines)
        {
            Tclog.D(TAG + "/WriteDbFile", "v");
            if (IsEncrypting())
            {
                WriteFileEncrypted(GetEncPath(fpath), lines);
                return;
            }
            WriteLines(fpath, lines, false);
        }

        /// <summary>
        /// Reads whichever form the current setting selects. A missing file yields an empty list.
        /// </summary>
        public static List<String> ReadDbFile(String fpath)
        {
            Tclog.D(TAG + "/ReadDbFile", "v");
            List<string> ret;
            if (IsEncrypting())
            {
                ret = ReadFileEncrypted(GetEncPath(fpath));
            }
            else
            {
                ret = ReadLines(fpath);
            }
            int sz = ret.Count;
            // Only the last line is checked. One shorter than 4 characters, such as a blank
            // trailing line, is dropped.
            if (sz > 0 && ret[sz - 1].Length < 4)
            {   // safeguard against mishaps
                ret.RemoveAt(sz - 1);
            }
            return ret;
        }
        
        /* operations of write update */
        
        public static void WriteUpdateLines(String fpath, List<String> lines, bool append)
        {
            string TAG2 = TAG + "/WriteUpdateLines";
            Tclog.D(TAG2, "fpath=" + fpath);
            if (IsEncrypting())
            {
                WriteLines(GetEncPath(fpath), GetLinesEncrypted(lines), append);
            }
            else
            {
                WriteLines(fpath, lines, append);
            }
            Tclog.D(TAG2, "-");
        }

        public static List<String> ReadUpdateLines(String fpath)
        {
            Tclog.D(TAG + "/ReadUpdateLines", "v");
            if (IsEncrypting())
            {
                return GetLinesDecrypted(ReadLines(GetEncPath(fpath)));
            }
            return ReadLines(fpath);
        }
       
        /// <summary>
        /// Produces one Base64 ciphertext per input line, keeping order and count.
        /// </summary>
        private static List<String> GetLinesEncrypted(List<String> lines)
        {
            List<String> lines2 = new List<string>(lines.Count);
            foreach (String line in lines)
            {
                lines2.Add(EncryptString(line));
            }
            return lines2;
        }

        /// <summary>
        /// File.AppendAllLines creates a missing file. A failure is logged and reported as false
        /// rather than thrown.
        /// </summary>
        public static bool WriteLines(String fpath, List<String> lines, bool append)
        {
            string TAG2 = TAG + "/WriteLines";
            Tclog.D(TAG2, "fpath=" + fpath + " count=" + lines.Count);
            try
            {
                if (append)
                {
                    File.AppendAllLines(fpath, lines);
                }
                else
                {
                    File.WriteAllLines(fpath, lines);
                }
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "Write failed " + fpath, e);
                return false;
            }
            return true;
        }

        /* operations of write string */

        public static void WriteString(String fpath, String buf, bool append)
        {
            string TAG2 = TAG + "/WriteString";
            Tclog.D(TAG2, "fpath=" + fpath + " len=" + buf.Length);
            try
            {
                if (append)
                {
                    File.AppendAllText(fpath, buf);
                }
                else
                {
                    File.WriteAllText(fpath, buf);
                }
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "Write failed " + fpath, e);
            }
        }

        private static List<String> GetLinesDecrypted(List<String> enclines)
        {
            List<String> lines = new List<string>(enclines.Count);
            foreach (String enceline in enclines)
            {
                lines.Add(DecryptString(enceline));
            }
            return lines;
        }

        /* string array read */

        public static List<string> ReadLines(String fpath)
        {
            string TAG2 = TAG + "/readLines";
            Tclog.D(TAG2, "fpath=" + fpath);
            List<String> lines = new List<string>();
            if (!File.Exists(fpath))
            {
                Tclog.D(TAG2, "cannot find " + fpath);
                return lines;
            }

            try
            {
                lines = new List<String>(File.ReadAllLines(fpath));
            }
            catch (IOException io)
            {
                Tclog.E(TAG2, "read failed " + fpath, io);
            }
            Tclog.D(TAG2, "read " + lines.Count + " lines from " + fpath);
            return lines;
        }

        /* encrypt handle functions */

        private static bool WriteFileEncrypted(String fpath, List<String> lines)
        {
            string TAG2 = TAG + "/WriteFileEncrypted";
            Tclog.D(TAG2, "fpath=" + fpath + " count=" + lines.Count);
            StringBuilder sb = new StringBuilder();
            foreach (String line in lines)
            {
                sb.Append(line).Append(Tcp.NL);
            }
            Tclog.D(TAG2, "encrypt start");
            Tclog.T(TAG2, Tcp.NL + sb.ToString());
            string encbuf = EncryptString(sb.ToString());
            Tclog.D(TAG2, "encrypt end");

            try
            {
                File.WriteAllText(fpath, encbuf);
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "Write failed " + fpath, e);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Decrypts the whole file and splits it back into lines, keeping only the lines
        /// Tcstr.IsNotEmpty accepts. This drops the empty line left by the trailing Tcp.NL. Only
        /// IOException is caught here, so bad Base64 or a failed decryption reaches the caller.
        /// </summary>
        private static List<String> ReadFileEncrypted(String fpath)
        {
            string TAG2 = TAG + "/ReadFileEncrypted";
            Tclog.D(TAG2, "fpath=" + fpath);
            List<String> lines = new List<string>();
            if (!File.Exists(fpath))
            {
                Tclog.D(TAG2, "cannot find " + fpath);
                return lines;
            }

            try
            {
                string buf = DecryptString(File.ReadAllText(fpath));
                Tclog.T(TAG2, Tcp.NL + buf);
                StringReader reader = new StringReader(buf);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (Tcstr.IsNotEmpty(line))
                    {
                        lines.Add(line);
                    }
                }
            }
            catch (IOException io)
            {
                Tclog.E(TAG2, "read failed " + fpath, io);
            }
            Tclog.D(TAG2, "read " + lines.Count + " lines from " + fpath);
            return lines;
        }

        /* service operations */

        public static void DelDbFile(String fpath)
        {
            if (IsEncrypting())
            {
                Del(GetEncPath(fpath));
                return;
            }
            Del(fpath);
        }

        /// <summary>
        /// For a directory, only its top-level files are deleted. The directory and any
        /// subdirectories stay. The first file that fails to delete ends the loop through the outer
        /// catch.
        /// </summary>
        public static void Del(String fpath)
        {
            String TAG2 = TAG + "/Del";
            try
            {
                if (File.Exists(fpath))
                {
                    File.Delete(fpath);
                    Tclog.D(TAG2, "del ok " + fpath);
                    return;
                }
                if (Directory.Exists(fpath))
                {
                    Tclog.D(TAG2, "dir found " + fpath);
                    string[] files = Directory.GetFiles(fpath);
                    foreach (string file in files)
                    {
                        File.Delete(file);
                        Tclog.T(TAG2, "del ok " + file);
                    }
                    Tclog.D(TAG2, "deleted " + files.Length);
                    return;
                }
                Tclog.D(TAG2, "not found " + fpath);
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "Delete failed " + fpath, e);
            }
        }

        /// <summary>
        /// FileInfo.Length throws for a missing file, so a missing file and an empty file both
        /// return 0.
        /// </summary>
        public static long GetSize(String fpath)
        {
            string TAG2 = TAG + "/GetSize";
            try
            {
                FileInfo file = new FileInfo(fpath);
                return file.Length;
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "failed " + fpath, e);
                return 0;
            }
        }
 
        public static void Deldb()
        {
            string TAG2 = TAG + "/deldb";
            Tclog.D(TAG2, "x");
            string[] fpaths = Directory.GetFiles(data.AppConfig.dbDirStr);
            foreach (string fpath in fpaths)
            {
                Del(fpath);
            }
            Tclog.D(TAG2, "-");
        }
        
        /// <summary>
        /// Converts each ".dat" file in the database directory to its ".enc" form. "update-" files
        /// get per-line ciphertext, and every other file becomes a single block, matching what the
        /// read methods expect.
        /// </summary>
        public static void EncryptDb()
        {
            string TAG2 = TAG + "/EncryptDb";
            Tclog.D(TAG2, "x");
            string[] fpaths = Directory.GetFiles(data.AppConfig.dbDirStr);
            foreach (string fpath in fpaths)
            {
                if (fpath.EndsWith(".dat"))
                {
                    bool written;
                    if (Path.GetFileName(fpath).StartsWith("update-"))
                    {
                        written = WriteLines(GetEncPath(fpath), GetLinesEncrypted(ReadLines(fpath)), false);
                    }
                    else
                    {
                        written = WriteFileEncrypted(GetEncPath(fpath), ReadLines(fpath));
                    }
                    // The plain file goes only once its encrypted copy is written.
                    if (written)
                    {
                        Del(fpath);
                    }
                }
            }
            Tclog.D(TAG2, "-");
        }
        
        /// <summary>
        /// Reverse of EncryptDb. Each ".enc" file is decrypted in the layout its name implies and
        /// written as plain ".dat" lines.
        /// </summary>
        public static void DecryptDb()
        {
            string TAG2 = TAG + "/DecryptDb";
            Tclog.D(TAG2, "x");
            string[] fpaths = Directory.GetFiles(data.AppConfig.dbDirStr);
            foreach (string fpath in fpaths)
            {
                if (fpath.EndsWith(".enc"))
                {
                    bool written;
                    if (Path.GetFileName(fpath).StartsWith("update-"))
                    {
                        written = WriteLines(GetDatPath(fpath), GetLinesDecrypted(ReadLines(fpath)), false);
                    }
                    else
                    {
                        written = WriteLines(GetDatPath(fpath), ReadFileEncrypted(GetEncPath(fpath)), false);
                    }
                    // The encrypted file goes only once its plain copy is written.
                    if (written)
                    {
                        Del(fpath);
                    }
                }
            }
            Tclog.D(TAG2, "-");
        }
        
        /// <summary>
        /// String.Replace changes every ".dat" in the path, not only the extension.
        /// </summary>
        private static string GetEncPath(string fpath) 
        { 
            return fpath.Replace(".dat", ".enc"); 
        }
        
        private static string GetDatPath(string fpath) 
        { 
            return fpath.Replace(".enc", ".dat"); 
        }

        /// <summary>
        /// The flag is read from the settings on each call. Switching it changes which file form
        /// later reads and writes use, while converting existing files is left to EncryptDb and
        /// DecryptDb.
        /// </summary>
        private static bool IsEncrypting()
        {
            return data.CompanySet.GetInstance().GetSettings().IsSencrypt();
        }

        public static void DelOldReports()
        {
            string TAG2 = TAG + "/deloldreports";
            Tclog.D(TAG2, "x");
            string[] files = Directory.GetFiles(data.AppConfig.repDirStr);

            foreach (var file in files)
            {   //  delete one day older file
                FileInfo finfo = new FileInfo(file);
                // TimeSpan.Days is truncated, so a report 47 hours old gives 1 and stays, while
                // one 48 hours old gives 2 and is deleted.
                if(Tcdate.GetDifferenceInDays(DateTime.Now, finfo.LastWriteTime) > 1)
                {
                    Del(Path.GetFullPath(file));
                }
            }
            Tclog.D(TAG2, "-");
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent directories.
        /// </summary>
        public static void DirCheck(String fpath)
        {
            string TAG2 = TAG + "/DirCheck";
            if (Directory.Exists(fpath))
            {
                Tclog.D(TAG2, fpath + " ok");
                return;
            }
            try
            {
                Directory.CreateDirectory(fpath);
                Tclog.D(TAG2, fpath + " created");
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "Create failed " + fpath, e);
            }
        }

        /* copy and backup/restore services */

        public static bool Copy(string srcpath, string dstpath)
        {
            string TAG2 = TAG + "/copy";
            Tclog.D(TAG2, "srcpath=" + srcpath + " dstpath=" + dstpath);
            if (srcpath == null || srcpath.Length < 5 || dstpath == null || dstpath.Length < 5)
            {
                Tclog.E(TAG2, "failed");
                return false;
            }
            try
            {
                bool srcIsFile = srcpath.Substring(srcpath.Length-5, 5).Contains('.') ;
                bool dstIsFile = dstpath.Substring(dstpath.Length-5, 5).Contains('.');

                if (srcIsFile)
                {
                    if (dstIsFile)
                    {
                        File.Copy(srcpath, dstpath, true);
                    }
                    else
                    {
                        // When only the source is a file, the destination is treated as a
                        // directory and the file keeps its own name there.
                        if (!dstpath.EndsWith(Tcp.DS))
                        {
                            dstpath += Tcp.DS;
                        }
                        File.Copy(srcpath, dstpath + Path.GetFileName(srcpath), true);
                    }
                    return true;
                }

                // Directory.CreateDirectory does nothing for a directory that already exists.
                if (! File.Exists(dstpath))
                {
                    Directory.CreateDirectory(dstpath);
                }
                // Only top-level files are copied. Each destination path is formed by replacing
                // the source path text within the file's path.
                string[] fpaths = Directory.GetFiles(srcpath);
                foreach (string fpath in fpaths)
                {   // copy file same name without path
                    string dfpath = fpath.Replace(srcpath, dstpath);
                    Tclog.T(TAG2, "copying " + fpath + " " + dfpath);
                    File.Copy(fpath, dfpath, true);
                }
                Tclog.D(TAG2, "copied " + fpaths.Length);
                return true;
                
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "Copy failed srcpath=" + srcpath + " dstpath=" + dstpath, e);
                return false;
            }
        }
        
        /// <summary>
        /// Writes the database directory to "bid.zip" under rootdir. ZipFile.CreateFromDirectory
        /// throws when that zip already exists, which returns false.
        /// </summary>
        public static bool Zipdb(string bid, string rootdir)
        {
            string TAG2 = TAG + "/zipdb";
            string zippath = rootdir + Tcp.DS + bid + ".zip";
            Tclog.D(TAG2, "x zippath=" + zippath);
            try
            {
                ZipFile.CreateFromDirectory(data.AppConfig.dbDirStr, zippath);
                return true;
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "failed bid=" + bid + " rootdir=" + rootdir, e);
                return false;
            }
        }

        /// <summary>
        /// Outside emergency mode, entries named "settings." are skipped. Every restored entry
        /// overwrites its target, and the flag is then set by whether any ".enc" entry was
        /// restored.
        /// </summary>
        public static bool Unzipdb(string zippath, bool emg)
        {
            string TAG2 = TAG + "/unzipdb";
            Tclog.D(TAG2, "x zippath=" + zippath + " emg=" + emg);
            try
            {
                bool anyenc = false;
                string dbDir = data.AppConfig.dbDirStr;
                // The trailing separator makes the prefix test below reject a sibling folder such
                // as "db2" when the base is "db".
                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(dbDir) ? "." : dbDir);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }
                using ZipArchive archive = new ZipArchive(File.OpenRead(zippath));
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (!emg && entry.Name.StartsWith("settings."))
                    {   // skip field spec and alias in nornal mode
                        Tclog.D(TAG2, "skipped settings");
                        continue;
                    }
                    // Path.GetFullPath resolves ".." segments in the entry name, so the prefix
                    // test sees the real target.
                    String destPath = Path.GetFullPath(Path.Combine(baseDir, entry.FullName));
                    if (!destPath.StartsWith(baseDir, StringComparison.Ordinal))
                    {   // entry would land outside the db directory
                        Tclog.E(TAG2, "skipped entry outside db dir " + entry.FullName);
                        continue;
                    }
                    if (entry.Name.EndsWith(".enc")) { anyenc = true; }
                    entry.ExtractToFile(destPath, true);
                    Tclog.D(TAG2, "restored " + destPath);
                    // delete old file
                    Del(entry.Name.EndsWith(".dat") ? destPath.Replace(".dat", ".enc") : destPath.Replace(".enc", ".dat"));
                }
                data.Settings settings = data.CompanySet.GetInstance().GetSettings();

                // If no ".enc" entry was restored, the flag is turned off, so later reads look for
                // ".dat" files.
                if (anyenc != settings.IsSencrypt())
                {   // make consistent to actual encryption status
                    settings.UpdateEncrypt(anyenc);
                }
                return true;
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "failed zippath=" + zippath , e);
                return false;
            }
        }

        public static string Zipfile(string fpath)
        {
            string TAG2 = TAG + "/zipfile";
            Tclog.D(TAG2, "x");

            string zippath;
            // A ".log" extension is replaced, so "app.log" becomes "app.zip". Any other name gets
            // ".zip" appended.
            if (fpath.EndsWith(".log"))
            {
                zippath = fpath.Substring(0, fpath.Length - 4) + ".zip";
            }
            else
            {
                zippath = fpath + ".zip";
            }

            bool okdone = false;
            try
            {
                using (ZipArchive archive = System.IO.Compression.ZipFile.Open(zippath, ZipArchiveMode.Create))
                {
                    archive.CreateEntryFromFile(fpath, Path.GetFileName(fpath));
                }
                okdone = true;
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "failed fpath=" + fpath, e);
            }
            // On failure, whatever sits at the zip path is removed and null is returned.
            if (!okdone)
            {
                Del(zippath);
            }
            Tclog.D(TAG2, "- ret=" + okdone);
            return okdone ? zippath : null;
        }
        
        /* encryption services */

        private static byte[] Encrypt(byte[] plainTextByte)
        {
            string TAG2 = TAG + "/Encrypt";
            Tclog.D(TAG2, "len=" + plainTextByte.Length);
            try
            {
                Aes aes = Aes.Create();  // 256
                aes.BlockSize = 128;
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                // PKCS7 pads to whole 16-byte blocks and adds a full block when the input is
                // already aligned. So 5 input bytes give 16, and 16 give 32.
                aes.Padding = PaddingMode.PKCS7;

                byte[] key = new byte[aesKey.Length];
                Array.Copy(aesKey, key, aesKey.Length);
                byte[] iv = new byte[16];
                Array.Copy(ivarr, iv, 16);

                aes.Key = key;
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor();
                return encryptor.TransformFinalBlock(plainTextByte, 0, plainTextByte.Length);
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "failed plainTextByte=" + Tcstr.ByteArrayToLogString(plainTextByte), e);
                return null;
            }
        }
       
        /// <summary>
        /// UTF-8 bytes are encrypted and then Base64-encoded. A 5-character ASCII string becomes 16
        /// cipher bytes, or 24 Base64 characters.
        /// </summary>
        public static string EncryptString(String plainText)
        {
            return System.Convert.ToBase64String(Encrypt(System.Text.Encoding.UTF8.GetBytes(plainText)));
        }

        // Decrypt a byte array into a byte array using a key and an IV 
        private static byte[] Decrypt(byte[] encryptedBytes)
        {
            string TAG2 = TAG + "/Decrypt";
            Tclog.T(TAG2, "len=" + encryptedBytes.Length);
            try
            {
                Aes aes = Aes.Create();  // 256
                aes.BlockSize = 128;
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                byte[] key = new byte[aesKey.Length];
                Array.Copy(aesKey, key, aesKey.Length);
                byte[] iv = new byte[16];
                Array.Copy(ivarr, iv, 16);

                aes.Key = key;
                aes.IV = iv;

                ICryptoTransform decryptor = aes.CreateDecryptor();
                return decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
            }
            catch (Exception e)
            {
                Tclog.E(TAG2, "failed encryptedBytes=" + Tcstr.ByteArrayToLogString(encryptedBytes), e);
                return null;
            }
        }
        
         /// <summary>
         /// Invalid Base64 throws FormatException. A null from Decrypt makes Encoding.GetString
         /// throw ArgumentNullException.
         /// </summary>
         public static String DecryptString(String cipherText)
        {
             byte[] plainTextBytes = Decrypt(System.Convert.FromBase64CharArray(cipherText.ToCharArray(), 0, cipherText.Length));
            return System.Text.Encoding.UTF8.GetString(plainTextBytes);
        }

        /// <summary>
        /// SHA-256 over the UTF-8 input followed by the aesKey bytes, returned as a 44-character
        /// Base64 string. Equal inputs always give equal hashes.
        /// </summary>
        public static string GeneratePasswordHash(string input)
        {
            string TAG2 = TAG + "/GeneratePasswordHash";
            Tclog.D(TAG2, "input.len=" + input.Length);
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] combinedBytes = new byte[inputBytes.Length + aesKey.Length];

            Buffer.BlockCopy(inputBytes, 0, combinedBytes, 0, inputBytes.Length);
            Buffer.BlockCopy(aesKey, 0, combinedBytes, inputBytes.Length, aesKey.Length);

            string ret = System.Convert.ToBase64String(SHA256.HashData(combinedBytes));

            Tclog.D(TAG2, "ret len=" + ret.Length);
            return ret;
        }

        /// <summary>
        /// A password is stored as "p2$salt$hash": PBKDF2-SHA256 over a random salt, so equal
        /// passwords give different hashes and each guess costs many rounds.
        /// </summary>
        public static string GenerateSaltedPasswordHash(string input)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            // The stored text is "p2$", then the 24-character Base64 salt, "$", and the
            // 44-character Base64 hash.
            return "p2$" + System.Convert.ToBase64String(salt) + "$" + System.Convert.ToBase64String(Pbkdf2(input, salt));
        }

        private static byte[] Pbkdf2(string input, byte[] salt)
        {
            // The iteration count, hash algorithm and output length must match whatever stored the
            // hash. Changing any of them makes existing salted hashes fail to verify.
            return Rfc2898DeriveBytes.Pbkdf2(input, salt, 100000, HashAlgorithmName.SHA256, 32);
        }

        /// <summary>
        /// Checks a password against a stored hash, also one stored by GeneratePasswordHash before
        /// salted hashes.
        /// </summary>
        public static bool IsPasswordHash(string input, string stored)
        {
            // Base64 never contains '$', so an older unsalted hash splits into one part and takes
            // the legacy path. The "p2" prefix itself is not checked.
            string[] parts = stored.Split('$');
            if (parts.Length != 3)
            {
                return GeneratePasswordHash(input).Equals(stored);
            }
            // FixedTimeEquals takes the same time wherever the bytes differ.
            return CryptographicOperations.FixedTimeEquals(Pbkdf2(input, System.Convert.FromBase64String(parts[1])),
                System.Convert.FromBase64String(parts[2]));
        }

        /// <summary>
        /// Lines are joined with no separator before hashing, so only the combined text counts:
        /// ["ab","c"] and ["a","bc"] hash alike.
        /// </summary>
        public static string GenerateFileHash(List<string> lines)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in lines)
            {
                sb.Append(line);
            }
            return GeneratePasswordHash(sb.ToString());
        }
    }
}
