// Stands in for the Ultimate Joystick plug-in: holds the joystick's position, which the host sets while it drags.
using UnityEngine;

public class UltimateJoystick : MonoBehaviour
{
    public Vector2 JoystickPosition;
}
