/*
 * Tracks the pauses that a script runner checks before moving on. Input cannot end a force wait,
 * whether it is timed or lasts while a sound effect plays. A timed skippable wait ends on the next
 * press. An auto-mode delay advances through a callback. Each wait is held as a running coroutine
 * and counts as active while its field is non-null.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class WaitController : MonoBehaviour, IForceWait, ISkippableWait
{
	Coroutine forceWaitCoroutine;
	Coroutine skippableWaitCoroutine;
	Coroutine sePlayingWaitCoroutine;
	public bool isInputWait = false;
	public bool isSelectWait = false;

	public bool IsEnableProcess
	{
		get { return isInputWait || isSelectWait; }
	}

	public void SetForceWait(float duration)
	{
		forceWaitCoroutine = StartCoroutine(ForceWaitCoroutine(duration));
	}
	IEnumerator ForceWaitCoroutine(float duration)
	{
		// WaitForSeconds follows Time.timeScale, so these timers stop while scene loading holds it
		// at 0.
		yield return new WaitForSeconds(duration);

		forceWaitCoroutine = null;
	}

	public void SetSkippableWait(float duration)
	{
		skippableWaitCoroutine = StartCoroutine(SkippableWaitCoroutine(duration));
	}
	IEnumerator SkippableWaitCoroutine(float duration)
	{
		yield return new WaitForSeconds(duration);

		skippableWaitCoroutine = null;
	}

	public void SetSePlayingWait(int channel)
	{
		sePlayingWaitCoroutine = StartCoroutine(SePlayingWaitCoroutine(channel));
	}
	IEnumerator SePlayingWaitCoroutine(int channel)
	{
		yield return new WaitWhile(() =>
		{
			return SoundManager.Instance.IsSEPlaying(channel);
		});

		sePlayingWaitCoroutine = null;
	}

	public bool IsForceWait()
	{
		return forceWaitCoroutine != null || sePlayingWaitCoroutine != null;
	}

	public bool IsSkippableWait()
	{
		return skippableWaitCoroutine != null;
	}

	/// <summary>
	/// Returns false when the press only ended a skippable wait, so the caller should not also
	/// advance.
	/// </summary>
	public bool OnPressNext()
	{
		if (IsSkippableWait())
		{
			StopCoroutine(skippableWaitCoroutine);
			skippableWaitCoroutine = null;
			return false;
		}

		return true;
	}

	Coroutine autoWaitCoroutine;
	public void StartAutoWait(Action callback)
	{
		// Only one auto wait runs at a time, and calls made while one is pending are ignored.
		if (autoWaitCoroutine != null)
		{
			return;
		}

		autoWaitCoroutine = StartCoroutine(AutoWaitCoroutine(callback));
	}
	IEnumerator AutoWaitCoroutine(Action callback)
	{
		// A higher forwarding speed gives a shorter delay: 0.75 gives (1 − 0.75) × 2 = 0.5 s, 1
		// gives no delay, and 0 gives 2 s.
		float waitTime = (1.0f - ConfigManager.Instance.autoModeTextForwardingSpeed) * 2.0f;
		yield return new WaitForSeconds(waitTime);
		if (callback != null)
		{
			callback();
		}

		autoWaitCoroutine = null;
	}
	public void CancelAutoWait()
	{
		if (autoWaitCoroutine != null)
		{
			StopCoroutine(autoWaitCoroutine);
			autoWaitCoroutine = null;
		}
	}

	/// <summary>
	/// Only the input and select flags are stored. Running waits are not, so a loaded game starts
	/// with none active.
	/// </summary>
	public void Save(BinaryWriter bw)
	{
		bw.Write(isInputWait);
		bw.Write(isSelectWait);
	}

	public void Load(BinaryReader br)
	{
		isInputWait = br.ReadBoolean();
		isSelectWait = br.ReadBoolean();
	}
}
