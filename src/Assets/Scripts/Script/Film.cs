/*
 * Tints a sprite by fading it in to a chosen color or fading its alpha out to zero over a given
 * time, using one lerp coroutine. IsForceWait reports true while that coroutine runs. Save and
 * Load keep only whether the tint is on and its target color.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class Film : MonoBehaviour,IForceWait
{
    public SpriteRenderer sprite;
    Color targetColor
        ;
    Coroutine waitCoroutine;
    bool isEnable;

    private void Start()
    {
        isEnable = false;
        sprite.enabled = false;
    }

    public void DrawFilm(Color targetColor,float duration)
    {
        this.targetColor = targetColor;
        // Starts fully transparent in the target hue, so the coroutine effectively raises only
        // alpha.
        sprite.color = Utility.Alpha(targetColor, 0);
        isEnable = true;
        sprite.enabled = true;
        waitCoroutine=StartCoroutine(WaitCoroutine(duration, false));
    }

    public void FadeFilm(float duration)
    {
        // Keeps the current RGB and lerps alpha to zero, clearing isEnable at once so a save made
        // mid-fade records the film as off.
        targetColor = Utility.Alpha(sprite.color,0);
        isEnable = false;
        waitCoroutine = StartCoroutine(WaitCoroutine(duration, true));
    }

    IEnumerator WaitCoroutine(float duration,bool fade)
    {
        float time = 0;
        Color startColor = sprite.color;
        // With duration 2, at time 1 the color is halfway; with duration 0 the loop is skipped.
        while (time < duration)
        {
            sprite.color = Color.Lerp(startColor,targetColor,time/duration);
            time += Time.deltaTime;
            yield return null;
        }
        sprite.color = targetColor;
        waitCoroutine = null;

        if (fade)
        {
            isEnable = false;
            sprite.enabled = false;
        }
    }

    public bool IsForceWait()
    {
        return waitCoroutine!=null;
    }

    public void Blackout(float duration)
    {
        DrawFilm(Color.black, duration);
    }

    public void Whiteout(float duration)
    {
        DrawFilm(Color.white, duration);
    }

    public void Save(BinaryWriter bw)
    {
        bw.Write(isEnable);
        if (isEnable)
        {
            bw.Write(targetColor.r);
            bw.Write(targetColor.g);
            bw.Write(targetColor.b);
            bw.Write(targetColor.a);
        }
    }
    public void Load(BinaryReader br)
    {
        isEnable = br.ReadBoolean();
        if (isEnable)
        {
            float r = br.ReadSingle();
            float g = br.ReadSingle();
            float b = br.ReadSingle();
            float a = br.ReadSingle();
            // A duration of 0 skips the loop, so the saved color is applied before this call
            // returns.
            DrawFilm(new Color(r,g,b,a),0);
        }
    }

}
