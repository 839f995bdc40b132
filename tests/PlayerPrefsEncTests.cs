/*
 * Checks that values written through PlayerPrefsEnc are read back from the same file once its path
 * is set again. It also checks that the file's text holds none of them as written, and that a
 * deleted key is gone after the path is set once more.
 */
using System.IO;
using UnityEngine;
using Xunit;

[Collection("PlayerPrefs")]
public class PlayerPrefsEncTests
{
	[Fact]
	public void ValuesComeBackAfterReopenAndAreNotStoredInClear()
	{
		string file = Path.Combine(Path.GetTempPath(), "PlayerPrefsEncTests-" + Path.GetRandomFileName() + ".json");
		PlayerPrefs.path = file;
		PlayerPrefsEnc.Instance.SetInt("Item/count/sword", 4242);
		PlayerPrefsEnc.Instance.SetFloat("VolumeManager/volume", 0.625f);
		PlayerPrefsEnc.Instance.SetString("Outfits/slot/hat", "golden-helmet-guid");
		PlayerPrefsEnc.Instance.Save();

		PlayerPrefs.path = file;

		Assert.Equal(4242, PlayerPrefsEnc.Instance.GetInt("Item/count/sword"));
		Assert.Equal(0.625f, PlayerPrefsEnc.Instance.GetFloat("VolumeManager/volume"));
		Assert.Equal("golden-helmet-guid", PlayerPrefsEnc.Instance.GetString("Outfits/slot/hat"));
		Assert.True(PlayerPrefsEnc.Instance.HasKey("Item/count/sword"));
		// A key that was never written returns the default given, here 7.
		Assert.Equal(7, PlayerPrefsEnc.Instance.GetInt("missing", 7));

		// The raw file is searched for each value in its plain text form.
		string text = File.ReadAllText(file);
		Assert.DoesNotContain("4242", text);
		Assert.DoesNotContain("0.625", text);
		Assert.DoesNotContain("golden-helmet-guid", text);

		PlayerPrefsEnc.Instance.DeleteKey("Item/count/sword");
		PlayerPrefs.path = file;
		Assert.False(PlayerPrefsEnc.Instance.HasKey("Item/count/sword"));
		File.Delete(file);
	}
}
