/*
 * Switches a UI image between its active and passive sprite. When a Button is also present, it
 * sets the button's pressed sprite to the matching hover variant.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonAvailSwitcher : MonoBehaviour
{
    public Sprite passiveSprite;
    public Sprite activeSprite;

    public Sprite passiveSpriteHover;
    public Sprite activeSpriteHover;

    public void Activate( bool activate)
    {
        var sprite = activate ? activeSprite : passiveSprite;

        GetComponent<Image>().sprite = sprite;

        var button = GetComponent<Button>();

        if (button)
        {
            // SpriteState is a struct, so the edited copy has to be assigned back to the button.
            var spriteState = button.spriteState;
            sprite = activate ? activeSpriteHover : passiveSpriteHover;
            spriteState.pressedSprite = sprite;

            button.spriteState = spriteState;
        }
    }
}
