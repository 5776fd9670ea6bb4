using System;

/// <summary>
/// A GUI text element whose text GJGUIEngine refills from listener on every update.
/// </summary>
public class GJGUIAutoUpdateElement
{
	public GJGUIElement el;
	public Func<string> listener;

	public GJGUIAutoUpdateElement(GJGUIElement el, Func<string> listener)
	{
		this.el = el;
		this.listener = listener;
	}
}
