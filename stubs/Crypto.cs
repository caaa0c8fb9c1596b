// Stand-ins for the vendor's crypto libraries (RBSysLibNet82.cCryptoSys, DESBytes.clsDESBytesClass)
// and for CryptoSysAPI, none of which can be had here. CryptoSysAPI and the string cipher of
// cCryptoSys hand on to the framework's DES; the vendor's own file and key formats (file
// decryption, archive unpacking, "Dxx" keys, DESBytes) are not known and throw NotSupportedException.
using System;
using System.Security.Cryptography;
using System.Text;

namespace RBSysLibNet82
{
    public class cCryptoSys
    {
        private static ICryptoTransform Transform(string key, bool encrypt)
        {
            DES des = DES.Create();
            des.Mode = CipherMode.ECB;
            byte[] k = new byte[8];
            Array.Copy(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(key ?? "")), k, 8);
            des.Key = k;
            return encrypt ? des.CreateEncryptor() : des.CreateDecryptor();
        }

        public string stringEncrypt(string text, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            return CryptoSysAPI.Cnv.BytesToHex(Transform(key, true).TransformFinalBlock(data, 0, data.Length));
        }

        public string stringDecrypt(string hex, string key)
        {
            byte[] data = CryptoSysAPI.Cnv.HexToBytes(hex);
            return Encoding.UTF8.GetString(Transform(key, false).TransformFinalBlock(data, 0, data.Length));
        }

        public string DxxDecrypt(string text, string key) { throw new NotSupportedException("The vendor's Dxx cipher is not available."); }
        public string StringToHex(ref string text) { return CryptoSysAPI.Cnv.ToHex(text); }
        public int DecryptFile(string source, string dest, string key, ref string output) { throw new NotSupportedException("The vendor's file cipher is not available."); }
        public bool DecryptFile(ref short cipher, ref string source, ref string dest, ref bool a, ref string key, ref bool b) { throw new NotSupportedException("The vendor's file cipher is not available."); }
        public bool Unzip(string zip, string dest, string key, ref string name, ref string basePath, ref string output) { throw new NotSupportedException("The vendor's archive format is not available."); }
        public bool Unzip_Nopath(string zip, string dest, string key, ref string name, ref string basePath, ref string output) { throw new NotSupportedException("The vendor's archive format is not available."); }
    }
}

namespace DESBytes
{
    public class clsDESBytesClass
    {
        public string DecryptBYTES(ref string hex) { throw new NotSupportedException("The vendor's DESBytes format is not available."); }
    }
}

namespace CryptoSysAPI
{
    public enum Mode { ECB, CBC }

    public static class Cnv
    {
        public static string ToHex(string text) { return BytesToHex(Encoding.Default.GetBytes(text)); }
        public static string StringFromHex(string hex) { return Encoding.Default.GetString(HexToBytes(hex)); }
        internal static string BytesToHex(byte[] data) { return BitConverter.ToString(data).Replace("-", ""); }

        internal static byte[] HexToBytes(string hex)
        {
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return data;
        }
    }

    public static class Des
    {
        public static string Decrypt(string hexData, string hexKey, Mode mode, string hexIV)
        {
            DES des = DES.Create();
            des.Mode = mode == Mode.ECB ? CipherMode.ECB : CipherMode.CBC;
            des.Padding = PaddingMode.None;
            des.Key = Cnv.HexToBytes(hexKey);
            if (hexIV != null)
                des.IV = Cnv.HexToBytes(hexIV);
            byte[] data = Cnv.HexToBytes(hexData);
            return Cnv.BytesToHex(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }
}
