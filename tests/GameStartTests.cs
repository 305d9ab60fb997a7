/*
 * Checks that HB_FullInit.Start registers itself as PlayerIO.owner and sets the language flag.
 */
using PlayerIOClient;
using Xunit;

public class GameStartTests {
	[Fact]
	public void StartInitializesClientAndForcesDefaultLanguage() {
		var script = new HB_FullInit();
		script.Start();
		Assert.Same(script, PlayerIO.owner);
		Assert.True(VersionInfo.defaultLanguageForcedOnLoad);
	}
}
