/*
 * Keeps the game's values in PlayerPrefs as encrypted strings. Each string is encrypted with AES
 * under a key hashed from a fixed password, with a fresh random IV placed in front, and stored as
 * Base64. Ints and floats pass through invariant-culture strings. One lazily created instance
 * holds the single Crypt, which GetCrypt hands to other code so it can encrypt with the same key.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

// The game's saved values: kept in PlayerPrefs as strings encrypted with the game's key.
public class PlayerPrefsEnc
{
	const string cryptKey = "NTD/PlayerPrefsEnc/7f3a91c2e54b";

	static PlayerPrefsEnc instance;
	public static PlayerPrefsEnc Instance {
		get {
			if (instance == null) {
				instance = new PlayerPrefsEnc();
			}
			return instance;
		}
	}

	public class Crypt
	{
		byte[] key;

		public Crypt(string password) {
			using (SHA256 sha = SHA256.Create()) {
				// SHA-256 gives 32 bytes, so RijndaelManaged works with a 256-bit key.
				key = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
			}
		}

		public string EncryptString(string text) {
			using (RijndaelManaged aes = new RijndaelManaged()) {
				// A new random IV on each call makes the same text encrypt differently each time,
				// so the IV is stored ahead of the cipher for DecryptString to read back.
				aes.GenerateIV();
				byte[] iv = aes.IV;
				byte[] plain = Encoding.UTF8.GetBytes(text);
				byte[] cipher = aes.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);
				byte[] data = new byte[iv.Length + cipher.Length];
				iv.CopyTo(data, 0);
				cipher.CopyTo(data, iv.Length);
				return Convert.ToBase64String(data);
			}
		}

		public string DecryptString(string text) {
			byte[] data = Convert.FromBase64String(text);
			using (RijndaelManaged aes = new RijndaelManaged()) {
				// With the default 128-bit block size, the first 16 bytes are the IV that
				// EncryptString wrote, and the rest is the cipher.
				int ivLength = aes.BlockSize / 8;
				byte[] iv = new byte[ivLength];
				Array.Copy(data, iv, ivLength);
				return Encoding.UTF8.GetString(aes.CreateDecryptor(key, iv).TransformFinalBlock(data, ivLength, data.Length - ivLength));
			}
		}
	}

	Crypt crypt = new Crypt(cryptKey);

	public Crypt GetCrypt() {
		return crypt;
	}

	public bool HasKey(string key) {
		return PlayerPrefs.HasKey(key);
	}

	public void DeleteKey(string key) {
		PlayerPrefs.DeleteKey(key);
	}

	public void DeleteAll() {
		PlayerPrefs.DeleteAll();
	}

	public string GetString(string key, string defaultValue = "") {
		// A missing key returns defaultValue as is, without decrypting it; a stored value that is
		// not Base64 of this cipher throws.
		if (!PlayerPrefs.HasKey(key)) {
			return defaultValue;
		}
		return crypt.DecryptString(PlayerPrefs.GetString(key));
	}

	public void SetString(string key, string value) {
		PlayerPrefs.SetString(key, crypt.EncryptString(value));
	}

	public int GetInt(string key, int defaultValue = 0) {
		// The default goes through the same string path as stored values: a default of 7 becomes
		// "7", is returned unchanged for a missing key, and is parsed back to 7.
		return int.Parse(GetString(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
	}

	public void SetInt(string key, int value) {
		SetString(key, value.ToString(CultureInfo.InvariantCulture));
	}

	public float GetFloat(string key, float defaultValue = 0) {
		// The "R" format round-trips the float, so SetFloat(0.1f) reads back as exactly the same
		// float.
		return float.Parse(GetString(key, defaultValue.ToString("R", CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
	}

	public void SetFloat(string key, float value) {
		SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
	}

	// writeNow false: the values stay in PlayerPrefs, written out with the next Save() or when the game quits
	public void Save(bool writeNow = true) {
		if (writeNow) {
			PlayerPrefs.Save();
		}
	}
}
