/*
 * Each frame after Update, moves this RectTransform's anchor vertically to follow the local
 * player's aimDirectionShift, but only when that player is a KCCPlayer.
 */
using MiraRo.Players;
using UnityEngine;

namespace MiraRo.UI
{
    public class Crosshair : MonoBehaviour
    {
        private void LateUpdate()
        {
            if (Player.LocalInstance is KCCPlayer player)
            {
                RectTransform rt = transform as RectTransform;
                // InverseLerp maps -1..1 to 0..1 and clamps, so a shift of 0 centers the crosshair
                // and 0.5 puts it at 0.75 of the height.
                Vector2 anchor = new Vector2(0.5f, Mathf.InverseLerp(-1, 1, player.aimDirectionShift));
                rt.anchorMin = anchor;
                rt.anchorMax = anchor;
            }
        }
    }
}
