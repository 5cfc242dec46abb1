using Xunit;

namespace FenviVan.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void FormOpens()
        {
            FormHelper.Run(form =>
            {
                Assert.Equal("FenviVan", form.Text);
            });
        }
    }
}
