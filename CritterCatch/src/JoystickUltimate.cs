/*
 * Feeds a UI joystick's direction into the player's movement axes: dragging writes the normalized
 * stick X and Y, and releasing keeps them as the last axes before zeroing the current ones.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using CritterCatch.Player;
using JetBrains.Annotations;

public class JoystickUltimate : MonoBehaviour, IDragHandler, IPointerUpHandler
{
    public UltimateJoystick JoystickLeft;

    [UsedImplicitly]
    private void Awake()
    {
    }

    #region IDragHandler implementation

    public void OnDrag(PointerEventData eventData)
    {
        // Save Joystick Position (X) And (Y) Values
        PlayerBase.Instance.MovementAxisX = JoystickLeft.JoystickPosition.normalized.x;
        // Stick Y drives world Z; normalizing gives unit length, so a stick at (3, 4) yields 0.6
        // and 0.8.
        PlayerBase.Instance.MovementAxisZ = JoystickLeft.JoystickPosition.normalized.y;
    }

    #endregion

    #region IPointerUpHandler implementation

    public void OnPointerUp(PointerEventData eventData)
    {
        // Save Last Saved Joystick Position (X) And (Y) Values Before Reset
        PlayerBase.Instance.LastMovementAxisX = PlayerBase.Instance.MovementAxisX;
        PlayerBase.Instance.LastMovementAxisZ = PlayerBase.Instance.MovementAxisZ;
        PlayerBase.Instance.MovementAxisX = 0f;
        PlayerBase.Instance.MovementAxisZ = 0f;
    }
    #endregion
}
