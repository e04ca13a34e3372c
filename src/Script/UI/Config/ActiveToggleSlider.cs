/*
 * Tracks one highlighted instance across all instances through a static field: Activate turns off
 * the previous highlight, then turns on its own.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 押して選んだスライダーのハンドルを強調する. 選ばれるのは一度に一つ.
/// </summary>
public class ActiveToggleSlider : MonoBehaviour
{
	static ActiveToggleSlider current;

	public Graphic highlight;

	public void Activate ()
	{
		Reset ();
		current = this;
		highlight.enabled = true;
	}

	public static void Reset ()
	{
		if (current != null) {
			current.highlight.enabled = false;
		}
		current = null;
	}
}
