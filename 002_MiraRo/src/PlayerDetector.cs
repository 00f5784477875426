/*
 * Reports presence when a local player exists and its position lies inside the area, as judged by
 * CheckInside.
 */
using MiraRo.Players;

namespace MiraRo
{
    public class PlayerDetector : Detector
    {
        protected override bool CheckPresence()
        {
            if (!Player.LocalInstance)
                return false;

            return CheckInside(Player.LocalInstance.transform.position);
        }
    }
}
