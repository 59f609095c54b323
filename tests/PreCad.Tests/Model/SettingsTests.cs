using PreCad.Setting;
using Xunit;
using ProgramSettings = PreCad.Properties.Settings;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// Settings kept in settings.config: App installs PortableSettingsProvider on the
	/// program's Settings with the file in the settings root; here two Settings instances stand for two
	/// sessions and the folder is a temp folder.
	/// </summary>
	[Collection("Document")]
	public class SettingsTests : IDisposable
	{
		private readonly TempDir mDir = new();
		private readonly string? mSavedDirectory = PortableSettingsProviderBase.SettingsDirectory;

		public SettingsTests()
		{
			PortableSettingsProviderBase.SettingsDirectory = mDir.Path;
		}

		public void Dispose()
		{
			PortableSettingsProviderBase.SettingsDirectory = mSavedDirectory;
			mDir.Dispose();
		}

		private static ProgramSettings NewSession()
		{
			var settings = new ProgramSettings();
			PortableSettingsProvider.ApplyProvider(settings);
			return settings;
		}

		[Fact]
		public void SavedSettingsAreReadBackByANewProvider()
		{
			var first = NewSession();
			first.NewPaperWidth = 420.5;
			first.GridType = 1;
			first.DashedLineScale = 2.5f;
			first.IsUpgrade = true;
			first.ToolBars = "File,0,0,100\nEdit,0,1,<&>";
			first.Save();

			var second = NewSession();

			Assert.True(File.Exists(mDir["settings.config"]));
			Assert.Equal((420.5, 1, 2.5f, true, "File,0,0,100\nEdit,0,1,<&>"), (second.NewPaperWidth, second.GridType, second.DashedLineScale, second.IsUpgrade, second.ToolBars));
		}

		[Fact]
		public void UnreadableSettingsFileGivesTheDefaults()
		{
			File.WriteAllText(mDir["settings.config"], "<configuration><userSettings>");

			var settings = NewSession();

			Assert.Equal(-1, settings.WindowLeft);
			settings.WindowLeft = 5;
			settings.Save();
			Assert.Equal(5, NewSession().WindowLeft);
		}
	}
}
