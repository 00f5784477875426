/*
 * Zooms the player camera with the mouse wheel: scrolling up zooms in, scrolling down zooms out,
 * and the field of view eases toward the target every update.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace MiraRo.Players
{
    [AddComponentMenu("Player/Player Zoom")]
    public class PlayerZoomModule : PlayerModule
    {
        [SerializeField]
        private float lerpSpeed = 20;
        [SerializeField]
        private float zoomFOVRatio = 0.5f;
        private float defaultFOV;
        private bool zoomState;

        public override void OnInit()
        {
            // The camera's FOV at init is the unzoomed baseline; later changes to it elsewhere
            // aren't picked up.
            defaultFOV = player.Camera.fieldOfView;
        }

        public override void OnUpdate()
        {
            // A look-at target or any open interface cancels the zoom.
            if (player.FinalModifier.lookAtTarget.HasValue || UserInterface.Instance.AnyInterfaceOpen)
            {
                zoomState = false;
            }
            else
            {
                var scroll = Mouse.current.scroll.ReadValue().y;

                if (scroll > 0)
                {
                    zoomState = true;
                }
                else if (scroll < 0)
                {
                    zoomState = false;
                }
            }
            
            // E.g. a 60° default with ratio 0.5 zooms to 30°.
            float zoomFOV = zoomState ? defaultFOV * zoomFOVRatio : defaultFOV;
            // Lerp factor is 20 × deltaTime; Lerp clamps it to 1, so below 20 fps the FOV jumps
            // straight to the target.
            player.Camera.fieldOfView = Mathf.Lerp(player.Camera.fieldOfView, zoomFOV, lerpSpeed * Time.deltaTime);
        }
    }
}
