using System.Reflection.Metadata;
using System.Security.Cryptography;
using System.Text;

namespace BririLor.Util {
    public static class TokenGenerator {

        public static string GenerateRandomOTP(int length = 128) {

            int _otpchars = length;
            string saAllowedCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890";

            char[] chars = new char[_otpchars];

            using (var rng = new RNGCryptoServiceProvider()) {
                byte[] data = new byte[_otpchars];

                rng.GetBytes(data);

                for (int i = 0; i < _otpchars; i++) {
                    chars[i] = saAllowedCharacters[data[i] % saAllowedCharacters.Length];
                }
            }

            return new string(chars);
        }
    }
}
