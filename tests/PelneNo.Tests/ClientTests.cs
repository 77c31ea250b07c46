using System.Linq;
using Xunit;
using PelneNo;

public class ClientTests
{
    [Fact]
    public void EmailRule()
    {
        Assert.True("jan.kowalski@example.com".IsValidEmailAddress());
        Assert.False("jan.kowalski@example".IsValidEmailAddress());
    }
}
