// Stand-in for the Unity engine (UnityEngine.TouchScreenKeyboard): the on-screen keyboard; the host types into
// the open one with PlayerLoopHost.TypeText (the text is entered and the keyboard closes with done).
namespace UnityEngine
{
	public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard open_one;
		public string text { get; set; }
		public bool done { get; internal set; }
		public bool active { get; set; } = true;
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
			=> open_one = new TouchScreenKeyboard { text = text ?? "" };
		internal static void Type(string s)
		{
			if (open_one == null) return;
			open_one.text = s; open_one.done = true; open_one.active = false; open_one = null;
		}
	}
}
