// Stand-in for the Unity engine's UI graphics: a plain replacement written from the game's calls.
// Nothing is drawn; a graphic holds its colour, text and place on the canvas.
using System;

namespace UnityEngine
{
    public class RectTransform
    {
        public Vector2 anchoredPosition;
        public Rect rect;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform = new RectTransform();
        [NonSerialized] float fadeFrom, fadeTo, fadeTime, fadeElapsed;

        /// <summary>Fades the alpha to the target over the duration as frames run.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            fadeFrom = color.a;
            fadeTo = alpha;
            fadeTime = duration;
            fadeElapsed = 0;
        }

        void Update()
        {
            if (fadeElapsed >= fadeTime) { return; }
            fadeElapsed += Time.deltaTime;
            color.a = Mathf.Lerp(fadeFrom, fadeTo, fadeTime <= 0 ? 1 : fadeElapsed / fadeTime);
        }
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        public string text = "";
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Only named by a using in PlayerController; the namespace needs a type to exist.</summary>
    public class EventSystem : Behaviour { }
}
