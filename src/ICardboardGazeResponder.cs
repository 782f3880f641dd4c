/*
 * Contract for objects reacting to gaze entering, leaving and triggering them.
 */
using UnityEngine;

public interface ICardboardGazeResponder
{
    void OnGazeEnter();

    void OnGazeExit();

    void OnGazeTrigger();
}
