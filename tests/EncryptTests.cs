using CommonUtil;
using Xunit;

public class EncryptTests
{
    [Fact]
    public void PasswordHashAndDesRoundTrip()
    {
        // MD5 of "123456" is e10adc3949ba59abbe56e057f20f883e; each byte is written with "X", so 0a gives "A".
        Assert.Equal("E1ADC3949BA59ABBE56E057F2F883E", EncryptHelper.GetPassword("123456"));
        string encoded = EncryptHelper.DesEncode("Data Source=.;密码=1", "12345678", "87654321");
        Assert.NotEqual("Data Source=.;密码=1", encoded);
        Assert.Equal("Data Source=.;密码=1", EncryptHelper.DesDecode(encoded, "12345678", "87654321"));
        Assert.Null(EncryptHelper.DesDecode("not base64!", "12345678", "87654321"));
    }
}
