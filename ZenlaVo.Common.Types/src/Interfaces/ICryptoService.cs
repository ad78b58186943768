/*
 * Encrypts and decrypts strings, with text in and text out.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public interface ICryptoService
    {
        string Decrypt(string value);
        string Encrypt(string value);
    }
}
