using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen fade: FadeOut raises the image's alpha from 0 to 1 over fadeTime, then calls back.
/// </summary>
public class FadeScreen : MonoBehaviour
{
    public static FadeScreen Instance;
    public Image fadeImage; // Картинка на весь экран
    public float fadeTime = 1f;

    void Awake()
    {
        Instance = this;
    }

    public void FadeOut(System.Action onFaded)
    {
        StartCoroutine(Fade(onFaded));
    }

    IEnumerator Fade(System.Action onFaded)
    {
        for (float t = 0f; t < fadeTime; t += Time.deltaTime)
        {
            SetAlpha(t / fadeTime);
            yield return null;
        }
        SetAlpha(1f);
        onFaded?.Invoke();
    }

    void SetAlpha(float alpha)
    {
        Color color = fadeImage.color;
        color.a = alpha;
        fadeImage.color = color;
    }
}
