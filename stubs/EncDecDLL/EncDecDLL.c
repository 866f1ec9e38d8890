/* Stand-in for the native EncDecDLL.dll, which is not to be had here. rijndael_decrypt decrypts
   nothing: it copies src into the caller's buffer (the StringBuilder's capacity bounds it, as
   with the real one). Built as libEncDecDLL.so, which Mono loads for "EncDecDLL.dll". */
#include <string.h>

void rijndael_decrypt(const char *src, char *string_filled_in_dll)
{
    strcpy(string_filled_in_dll, src);
}
