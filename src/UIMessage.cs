/*
 * Shows a short TextMeshPro message with one of three optional animations and blanks it after a
 * delay. Show sets the text and size, plays the chosen tween, then schedules the clearing. A new
 * call cancels the pending clearing of the message it replaces, so only the newest message's timer
 * empties the text.
 */
using UnityEngine;
using TMPro;

public class UIMessage : MonoBehaviour
{
    public TextMeshProUGUI text;
    int clearId;

    void Awake()
    {
        // Replaces whatever was assigned in the inspector with the component on this same object.
        text = GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// animType 0 slides in from below, 1 pops once, 2 pulses repeatedly; any other value shows the
    /// text with no animation. duration is how many seconds pass before the text is cleared.
    /// </summary>
    public void Show(string txt, int animType = 0, float duration = 1, int size = 66)
    {
        text.text = txt;
        text.fontSize = size;
        switch (animType)
        {
            case 0:
                // Drops the object 200 units, then tweens it back to where it started over 0.3 s.
                transform.position += Vector3.down * 200;
                LeanTween.moveY(gameObject, transform.position.y + 200, .3f).setEaseInOutQuad();
                break;
            case 1:
                // One pop to 1.4 scale and back, 0.1 s in total.
                LeanTween.scale(gameObject, Vector3.one * 1.4f, .05f).setEaseInOutQuad().setOnComplete(() =>
                {
                    LeanTween.scale(gameObject, Vector3.one, .05f).setEaseInOutQuad();
                });
                break;
            case 2:
                // Fourteen 0.05 s steps chained by callbacks: one pop to 1.4, then six to 1.3,
                // each back to 1, 0.7 s in all.
                LeanTween.scale(gameObject, Vector3.one * 1.4f, .05f).setEaseInOutQuad().setOnComplete(() =>
                {
                    LeanTween.scale(gameObject, Vector3.one, .05f).setEaseInOutQuad().setOnComplete(() =>
                    {
                        LeanTween.scale(gameObject, Vector3.one * 1.3f, .05f).setEaseInOutQuad().setOnComplete(() =>
                        {
                            LeanTween.scale(gameObject, Vector3.one, .05f).setEaseInOutQuad().setOnComplete(() =>
                            {
                                LeanTween.scale(gameObject, Vector3.one * 1.3f, .05f).setEaseInOutQuad().setOnComplete(() =>
                                {
                                    LeanTween.scale(gameObject, Vector3.one, .05f).setEaseInOutQuad().setOnComplete(() =>
                                    {
                                        LeanTween.scale(gameObject, Vector3.one * 1.3f, .05f).setEaseInOutQuad().setOnComplete(() =>
                                        {
                                            LeanTween.scale(gameObject, Vector3.one, .05f).setEaseInOutQuad().setOnComplete(() =>
                                            {
                                                LeanTween.scale(gameObject, Vector3.one * 1.3f, .05f).setEaseInOutQuad().setOnComplete(() =>
                                                {
                                                    LeanTween.scale(gameObject, Vector3.one, .05f).setEaseInOutQuad().setOnComplete(() =>
                                                    {
                                                        LeanTween.scale(gameObject, Vector3.one * 1.3f, .05f).setEaseInOutQuad().setOnComplete(() =>
                                                        {
                                                            LeanTween.scale(gameObject, Vector3.one, .05f).setEaseInOutQuad().setOnComplete(() =>
                                                            {
                                                                LeanTween.scale(gameObject, Vector3.one * 1.3f, .05f).setEaseInOutQuad().setOnComplete(() =>
                                                                {
                                                                    LeanTween.scale(gameObject, Vector3.one, .05f).setEaseInOutQuad();
                                                                });
                                                            });
                                                        });
                                                    });
                                                });
                                            });
                                        });
                                    });
                                });
                            });
                        });
                    });
                });
                break;
        }

        // Bound to this object, so LeanTween.cancel on it also stops the clearing. A newer message
        // cancels the clearing of the one it replaces.
        LeanTween.cancel(gameObject, clearId);
        clearId = LeanTween.delayedCall(gameObject, duration, () =>
        {
            text.text = "";
        }).id;
    }
}
