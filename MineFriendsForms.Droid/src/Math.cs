/*
 * Registered with Xamarin.Forms' DependencyService as the Android IMath, it hashes text with MD5
 * and writes each digest byte as two lowercase hex digits.
 */
using System.Security.Cryptography;
using System.Text;

[assembly: Xamarin.Forms.Dependency(typeof(MineFriendsForms.Droid.Math))]
namespace MineFriendsForms.Droid
{
    public class Math : IMath
    {
        /// <summary>
        /// The lowercase hex MD5 of the text's UTF-8 bytes.
        /// </summary>
        public string MD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = new StringBuilder();
                // The "x2" format pads every byte to two digits, so the 16-byte digest always
                // gives 32 characters; byte 0x0A becomes "0a", not "a".
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                    hash.Append(b.ToString("x2"));
                return hash.ToString();
            }
        }
    }
}
