using Xunit;

namespace Nano3SystemServices.Tests
{
	public class OperationTests
	{
		[Fact]
		public void CheckOperationAllowedReadsTheDriveAndAllowsADownload()
		{
			using (TestHost host = new TestHost())
			{
				Assert.Equal(new object[] { true }, host.Run("CheckOperationAllowed", "Download"));
				Assert.Contains("Drive read DriveFaultStatus @7121", host.TraceText);
				Assert.Contains("Drive disconnect", host.TraceText);
			}
		}
	}
}
