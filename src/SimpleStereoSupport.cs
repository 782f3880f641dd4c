/*
 * Sets up a camera with left and right child cameras and copies its clip planes to both. In VR
 * mode with #modeok set it renders only through the children and keeps the screen on; otherwise it
 * renders only through the main camera.
 */
using UnityEngine;

public class SimpleStereoSupport : MonoBehaviour
{
  Camera main;
  Camera left;
  Camera right;

	void Awake()
  {
    main = this.GetComponent<Camera>();
    left = main.transform.FindChild("left-camera").GetComponent<Camera>();
    right = main.transform.FindChild("right-camera").GetComponent<Camera>();

    copy(main, left);
    copy(main, right);

    if (GameSettings.getBoolProperty(GameParameter.GFX_VR.getId()) && GameState.retrb("#modeok"))
    {
      main.cullingMask = 0x0;
      main.clearFlags = CameraClearFlags.Nothing;

      left.cullingMask = right.cullingMask = ~0x0;

      APIGateway.UnityDisableScreenTimeOut();
    } else
    {
      main.cullingMask = -1;
      // The children clear nothing and draw nothing, so they leave the main camera's image
      // untouched.
      left.clearFlags = right.clearFlags = CameraClearFlags.Nothing;
      left.cullingMask = right.cullingMask = 0;
    }
  }


  void copy(Camera from, Camera to)
  {
    to.nearClipPlane = from.nearClipPlane;
    to.farClipPlane = from.farClipPlane;
  }
}
