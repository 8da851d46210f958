/*
 * Holds lobby settings behind a lazily created singleton: sound and system settings objects,
 * screen mode, language, and one string stored in PlayerPrefs. Building it also stops the screen
 * from sleeping.
 */
using UnityEngine;

namespace ObvoFen
{
	public class LobbySettingManager
	{
		private static LobbySettingManager mInstance;

		private SoundSettings mSoundSettings;
		private SystemSettings mSystemSettings;

		public LobbySettingManager()
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			mSoundSettings = new SoundSettings ();
			mSystemSettings = new SystemSettings ();
		}

		public static LobbySettingManager Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new LobbySettingManager();
				}
				return mInstance;
			}
		}

		public SoundSettings SoundSettings
		{
			get { return mSoundSettings; }
		}

		public SystemSettings SystemSettings
		{
			get { return mSystemSettings; }
		}

		public string TransferString {
			get {
				// Read and written under one PlayerPrefs key. The setter writes and saves only
				// when the new value differs from the stored one.
				return PlayerPrefs.GetString ("epic-transfer-string", null);
			}
			set {
				if (PlayerPrefs.GetString ("epic-transfer-string", null) != value) {
					PlayerPrefs.SetString ("epic-transfer-string", value);
					PlayerPrefs.Save ();
				}
			}
		}

		public float GetBgmVolume()
		{
			return mSoundSettings.BgmVolume;
		}

		public void SetBgmVolume(float volume)
		{
			mSoundSettings.BgmVolume = volume;
		}

		public float GetSfxVolume()
		{
			return mSoundSettings.SfxVolume;
		}

		public void SetSfxVolume(float volume)
		{
			mSoundSettings.SfxVolume = volume;
		}

		public bool GetFullScreen ()
		{
			return mSystemSettings.IsFullScreen;
		}

		public void SetFullScreen(bool isFullScreen)
		{
			if(isFullScreen)
			{
				// Full screen uses the current display resolution, while windowed mode is fixed at
				// 1024x576. The flag is stored after the resolution change.
				int width = Screen.currentResolution.width;
				int height = Screen.currentResolution.height;

				Screen.SetResolution(width, height, true);
			}
			else
			{
				Screen.SetResolution(1024, 576, false);
			}

			mSystemSettings.IsFullScreen = isFullScreen;
		}

		public bool GetVibrationOn ()
		{
			return mSystemSettings.Vibration;
		}

		public void SetVibration(bool vibration)
		{
			mSystemSettings.Vibration = vibration;
		}

		public int GetLanguage()
		{
			return mSystemSettings.Language;
		}

		public string GetLanguageString()
		{
			string result = "en-us";

			// 0 gives en-us, 1 zh-cn and 2 th-th. Any other stored value, 3 included, falls
			// through to vi-vn.
			switch (mSystemSettings.Language)
			{
			case 0:
				result = "en-us";
				break;
			case 1:
				result = "zh-cn";
				break;
			case 2:
				result = "th-th";
				break;
			default:
				result = "vi-vn";
				break;
			}

			return result;
		}

		public void SetLanguage(int lang)
		{
			// Only 0 to 3 are accepted. Anything else shows an error popup and leaves the language
			// unchanged.
			if(lang < 0 || lang >= 4)
			{
				Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.ERROR, string.Empty, string.Empty, "Invalid Language Code: " + lang, "OK", null);
				return;
			}

			mSystemSettings.Language = lang;
		}

		public void SetLanguageString(string lang)
		{
			int resultLang = -1;
			bool error = false;
			// The reverse of GetLanguageString. Matching is exact and case-sensitive, so "EN-US"
			// is rejected with a popup and the language stays as it was.
			switch(lang)
			{
			case "en-us":
				resultLang = 0;
				break;
			case "zh-cn":
				resultLang = 1;
				break;
			case "th-th":
				resultLang = 2;
				break;
			case "vi-vn":
				resultLang = 3;
				break;
			default:
				Singleton<LobbyPopupManager>.Instance.TriggerPopupPanel(PopupType.ERROR, string.Empty, string.Empty, "Invalid Language Code: " + lang, "OK", null);
				error = true;
				break;
			}

			if(!error)
			{
				mSystemSettings.Language = resultLang;
			}
		}
	}
}
