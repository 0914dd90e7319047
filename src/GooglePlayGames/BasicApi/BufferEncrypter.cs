/*
 * Declares a delegate that returns a byte buffer for a given one, with a flag selecting encryption
 * or decryption.
 */
namespace GooglePlayGames.BasicApi
{
    public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);
}
