/*
 * Fades the screen through the IFade on the same object (the FadeUI): FadeIn covers it, Range
 * going from 0 to 1 over the given seconds, and FadeOut uncovers it, from 1 to 0. Callers yield
 * what they return inside their coroutines, so they go on once the fade has ended.
 */
using System.Collections;
using UnityEngine;

public class Fade : MonoBehaviour {
    public IEnumerator FadeIn(float seconds) {
        return FadeTo(1, seconds);
    }

    public IEnumerator FadeOut(float seconds) {
        return FadeTo(0, seconds);
    }

    IEnumerator FadeTo(float range, float seconds) {
        // Looked up here, so a caller's Start can fade before this object has started.
        IFade fade = GetComponent<IFade>();
        for (float time = 0; time < seconds; time += Time.deltaTime) {
            fade.Range = Mathf.Lerp(1 - range, range, time / seconds);
            yield return null;
        }
        fade.Range = range;
    }
}
