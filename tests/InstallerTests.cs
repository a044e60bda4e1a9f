/*
 * Exercises Installer1 against a scratch folder under the temp path. An install run is expected to
 * throw PlatformNotSupportedException yet still leave the target and user in the state table. An
 * uninstall run must keep a netsh.bat that is already in the temp folder.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Welnenix.Zenvatro.Installer;
using Xunit;

public class InstallerTests
{
	[Fact]
	public void InstallSavesItsStateThenStopsAtMonosMissingAccessControl()
	{
		string dir = Path.Combine(Path.GetTempPath(), "zenvatro-install-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// The target directory is passed with a trailing slash (dir + "/") but is expected back in
		// state as dir alone.
		var installer = new Installer1 { Context = new InstallContext(null, new[] { "KV_TARGETDIR=" + dir + "/", "KV_USERNAME=tester", "KV_ADD_DESKTOP_SHORTCUT=0" }) };
		var state = new Hashtable();

		Assert.Throws<PlatformNotSupportedException>(() => installer.Install(state));

		Assert.Equal(dir, state["TargetDir"]);
		Assert.Equal("tester", state["User"]);
		Directory.Delete(dir);
	}

	[Fact]
	public void UninstallLeavesANetshBatAlreadyInTheTempFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "zenvatro-uninstall-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		string bat = Path.Combine(Path.GetTempPath(), "netsh.bat");
		File.WriteAllText(bat, "@ECHO OFF\r\n");

		new Installer1().Uninstall(new Hashtable { ["TargetDir"] = dir });

		Assert.True(File.Exists(bat));
		File.Delete(bat);
		Directory.Delete(dir);
	}
}
