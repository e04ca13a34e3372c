/*
 * Moves a target transform along z to a distance derived from the camera's orthographic size and
 * field of view, and switches the camera's projection by angle.
 */
using UnityEngine;

public class SpriteCamera : MonoBehaviour {
    public Camera targetCamera;
    public Transform targetAreaTransform;

    public void Apply() {
        //カメラが写す座標を修正
        float screenHeight = targetCamera.orthographicSize;

        //視野角を半分に
        float halfFov = targetCamera.fieldOfView / 2f;
        //カメラからの相対位置算出
        float absoluteZ = Mathf.Tan(halfFov * Mathf.Deg2Rad);
        // Distance is orthographicSize / tan(fov/2): a size of 5 at 90° gives tan 45° = 1, so z =
        // 5.
        float localScale = screenHeight / absoluteZ;
        //カメラが写す座標にTransFormを動かす
        Vector3 camAreaAdjustPos = targetAreaTransform.localPosition;
        camAreaAdjustPos.z = localScale;
        targetAreaTransform.localPosition = camAreaAdjustPos;
    }

    public void SetFieldOfView(float degree) {
        // Below 10° the camera goes orthographic and Apply is skipped; otherwise the angle is
        // capped, so 120 becomes 90.
        if (degree < 10) {
            //正射投影に変える
            targetCamera.orthographic = true;
            return;
        }

        targetCamera.orthographic = false;
        targetCamera.fieldOfView = Mathf.Min(degree, 90);

        Apply();
    }
}
