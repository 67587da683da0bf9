/*
 * Checks that AesCrypto gives back the encrypted text when the same key is used and null when
 * another key is used.
 */
using BPMN_RPA_Studio;
using Xunit;

public class AesCryptoTests
{
    [Fact]
    public void Decrypt_returns_the_text_with_the_same_key_and_null_with_another()
    {
        var crypto = new AesCrypto();

        Assert.Equal("git password", crypto.Decrypt("", crypto.Encrypt("", "git password")));
        Assert.Equal("git password", crypto.Decrypt("flow key", crypto.Encrypt("flow key", "git password")));
        Assert.Null(crypto.Decrypt("other key", crypto.Encrypt("flow key", "git password")));
    }
}
