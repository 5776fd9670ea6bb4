using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The loading screen: runs the game's loading coroutine and shows its progress (0..1), a status
/// text, an optional message and the player's short id. It closes itself when the loading ends.
/// </summary>
public class iPreloader
{
	public static bool visible = false;
	public static float percent = 0f;
	// The shown bar follows percent smoothly.
	public static float shown_percent = 0f;
	public static string text = string.Empty;
	public static string message = string.Empty;
	public static string id_text = string.Empty;
	public static bool text_field_ready = false;

	private static int quants = 10;
	private const float BAR_SPEED = 1f; // of the whole bar per second

	/// <summary>
	/// Shows the screen and starts loader as a coroutine of MainGame. quants divides the rest of the
	/// bar for AddQuant steps.
	/// </summary>
	public static void Create(Func<IEnumerator> loader, int quants_count)
	{
		if (visible) return;
		visible = true;
		percent = shown_percent = 0f;
		text = message = string.Empty;
		quants = quants_count > 0 ? quants_count : 1;
		MainGame.instance.StartCoroutine(Run(loader()));
	}

	private static IEnumerator Run(IEnumerator loading)
	{
		yield return loading;
		SetPercent(1f);
		Hide();
	}

	public static void Hide()
	{
		visible = false;
		shown_percent = percent;
	}

	public static void Update()
	{
		shown_percent = Mathf.MoveTowards(shown_percent, percent, BAR_SPEED * Time.deltaTime);
	}

	public static void SetPercent(float p)
	{
		percent = Mathf.Clamp01(Mathf.Max(percent, p));
	}

	/// <summary>
	/// Moves the bar n parts of the rest towards the end.
	/// </summary>
	public static void AddQuant(int n = 1)
	{
		SetPercent(percent + n * (1f - percent) / quants);
	}

	public static void SetText(string t)
	{
		if (t == null) t = string.Empty;
		if (t != text && t.Length > 0) Debug.Log("iPreloader: " + t);
		text = t;
	}

	// The texts can be drawn once the text prefab is loaded.
	public static void InitTextField()
	{
		text_field_ready = true;
	}

	public static void InitTextFieldID(string id)
	{
		id_text = id ?? string.Empty;
	}

	/// <summary>
	/// On the very first start the loading takes longer: the player is told so.
	/// </summary>
	public static void ShowMessageIfNeeded()
	{
		if (!PlayerPrefs.HasKey("was_started"))
			message = GJL.GetLocaleCode() == "ru" ? "Первый запуск может занять несколько минут" : "The first start may take a few minutes";
	}

	public static void ShowInternetMessage()
	{
		message = GJL.GetLocaleCode() == "ru" ? "Для загрузки нужно подключение к интернету" : "An internet connection is needed to load the game";
	}

	public static void HideMessage()
	{
		message = string.Empty;
	}
}
