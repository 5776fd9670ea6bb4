using UnityEngine;
using NorteNia.Utilities;

public class DeepLinking {

	public static string deep_link_code = string.Empty;

	/// <summary>
	/// Must run before Process so that link callbacks are in place.
	/// </summary>
	public static void Init() {
		ValneLinURIHelper.BankOpen = OpenBank;
		ValneLinURIHelper.RefCodeUse = ProcessRefCode;
		ValneLinURIHelper.Failed = OnError;
	}

	public static void OpenBank() {
		Debug.Log("ValneLinURIHelper: OpenBank");
		BankWindowNew.ShowCriBank();
	}

	/// <summary>
	/// The code is saved under "deep_link" with the pause set; RefFactory.OnReadReftypes uses it once the
	/// referral types (and so its reward) are known.
	/// </summary>
	public static void ProcessRefCode(string code) {
		Debug.Log("ValneLinURIHelper: ProcessRefCode: " + code);
		deep_link_code = code;
		MainGame.deep_link_pause = true;
		PlayerPrefs.SetString("deep_link", code + string.Empty);
	}

	public static void OnError(string error) {
		Debug.LogError("ValneLinURIHelper: Error: " + error);
	}

	public static void Process() {
		Debug.Log("ValneLinURIHelper: Process");
		ValneLinURIHelper.Process();
	}

	/// <summary>
	/// True only at level 3 or above while a referral pause is pending.
	/// </summary>
	public static bool IsDeepLinkAfterTut() {
		return MainGame.player.level >= 3  && MainGame.deep_link_pause;
	}

}
