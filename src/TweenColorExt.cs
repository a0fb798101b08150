/*
 * Extension helpers that restart a TweenColor from its beginning and play it forward. FadeTo first
 * replaces both end colors.
 */
using UnityEngine;

public static class TweenColorExt
{
    public static void FadeTo(this TweenColor fadeSprite, Color fadeFrom, Color fadeTo)
    {
        fadeSprite.to = fadeTo;
        fadeSprite.from = fadeFrom;
        fadeSprite.ResetToBeginning();
        fadeSprite.Play(true); // Play Tween forward
    }

    public static void Fade(this TweenColor fadeSprite)
    {
        fadeSprite.ResetToBeginning();
        fadeSprite.Play(true); // Play Tween forward
    }
}
