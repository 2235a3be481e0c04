/*
 * Keeps a transform facing the camera by setting its forward to the negative of the camera's
 * forward after other updates each frame. The camera comes from CameraController first and from
 * the garage menu's stage camera otherwise, and is looked up again each LateUpdate while none has
 * been found.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    #region Fields

    public Transform Transform;
    private Transform _cameraTransform;

    #endregion

    #region Unity Functions

    private void Start()
    {
        if (Transform == null)
        {
            Transform = transform;
        }

        FindCamera();
    }

    #endregion

    #region Methods

    private void FindCamera()
    {
        if (CameraController.Instance != null && CameraController.Instance.Transform != null)
        {
            _cameraTransform = CameraController.Instance.Transform;
        }
        else if (Singleton<GarageMenu>.Instance && Singleton<GarageMenu>.Instance.StageCamera)
        {
            _cameraTransform = Singleton<GarageMenu>.Instance.StageCamera.transform;
        }
    }

    void LateUpdate()
    {
        if (_cameraTransform == null)
        {
            FindCamera();
        }

        if (_cameraTransform == null)
        {
            return;
        }

        Transform.forward = -_cameraTransform.forward;
    }

    #endregion
}
