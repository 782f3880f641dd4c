// Stand-in for the CharacterMotor script of Unity's Standard Assets (not its code): while enabled,
// it moves its transform each frame along inputMoveDirection (length capped at 1) at a walking
// speed. There is no ground, gravity, jumping or collision here; no moving platform either.
using System;
using UnityEngine;

public class CharacterMotor : MonoBehaviour
{
    [Serializable]
    public class CharacterMotorMovement
    {
        /// <summary>Metres per second at full input.</summary>
        public float maxForwardSpeed = 3f;
        [NonSerialized] public Vector3 velocity;
    }

    [Serializable]
    public class CharacterMotorMovingPlatform
    {
        [NonSerialized] public Vector3 platformVelocity;
    }

    public bool canControl = true;
    [NonSerialized] public Vector3 inputMoveDirection = Vector3.zero;
    public CharacterMotorMovement movement = new CharacterMotorMovement();
    public CharacterMotorMovingPlatform movingPlatform = new CharacterMotorMovingPlatform();

    void Update()
    {
        Vector3 dir = canControl ? Vector3.ClampMagnitude(inputMoveDirection, 1f) : Vector3.zero;
        movement.velocity = dir * movement.maxForwardSpeed;
        transform.position += (movement.velocity + movingPlatform.platformVelocity) * Time.deltaTime;
    }
}
