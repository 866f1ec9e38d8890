// Stand-in for the maker's DecryptLibrary, which is not to be had here. It decrypts nothing:
// DecryptData hands the value on as it is, so App.config holds the local database's own user
// and password.
namespace DecryptLibrary
{
    public class DecryptLibrary
    {
        public static string DecryptData(string strEncryptedString)
        {
            return strEncryptedString;
        }
    }
}
