using LorraRo;
using Xunit;

public class TextEncryptionTests
{
    [Fact]
    public void ValuesComeBackOnlyUnderTheirOwnKey()
    {
        string cipher = TextEncryption.Encrypt("user@mail.example 1234", "key-1");
        Assert.Matches("^[A-Za-z0-9_-]+$", cipher);
        Assert.Equal("user@mail.example 1234", TextEncryption.Decrypt(cipher, "key-1"));
        // The migration of the old notebook keeps a value as it was when Decrypt answers "-1".
        Assert.Equal("-1", TextEncryption.Decrypt(cipher, "key-2"));
        Assert.Equal("-1", TextEncryption.Decrypt("not a cipher", "key-1"));
    }
}
