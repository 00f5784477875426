/*
 * Draws the vehicle icon in one of two ways: fixed at the renderer's centre offset, optionally
 * with a dotted forward line, or at the vehicle's own world position. The centred mode draws in
 * identity compositor space, and the other mode in world XZ coordinates.
 */
namespace MiraRo.Graphics2D.MapFeatures
{
    using System;
    using UnityEngine;
    using UnityEssentials;

    [Serializable]
    public class VehicleMarkerFeature : MapFeature
    {
        public override string CustomName => "Vehicle Marker";
        
        public bool drawCentered = true;
        public bool drawForwardLine = true;

        public override void OnDraw(WorldMapRenderer renderer, MapGraphicsCompositor comp, float deltaTime)
        {
            if (drawCentered)
            {
                comp.Matrix = Matrix4x4.identity;

                // With AlignRotation the icon angle is 0; otherwise it is the centre anchor's yaw,
                // or 0 when there is no anchor.
                float headingOffset = renderer.AlignRotation ? 0f : (renderer.CenterAnchor ? renderer.CenterAnchor.eulerAngles.y : 0f);
                if (drawForwardLine)
                {
                    comp.Color = comp.renderSettings.rangeLineColor;
                    // Sine for x and cosine for y make 0 degrees point to +y and 90 degrees to +x;
                    // the line runs two units from the centre offset.
                    Vector2 dir = new Vector2(Mathf.Sin(headingOffset * Mathf.Deg2Rad), Mathf.Cos(headingOffset * Mathf.Deg2Rad));
                    comp.Lines.Draw(renderer.CenterOffset, renderer.CenterOffset + dir * 2, DashStyle.Dotted);
                }
                comp.Icons.Draw
                (
                    renderer.CenterOffset,
                    headingOffset,
                    comp.renderSettings.vehicleIcon.spriteIndex,
                    Color.white
                );
            }
            else
            {
                Vehicle vehicle = Vehicle.Instance;
                if (!vehicle) return;
                // Subtracting the map rotation keeps the icon's heading correct on a rotated map.
                float headingOffset = vehicle.Heading - renderer.Rotation;
                Vector3 worldPos = vehicle.transform.position;
                comp.Icons.Draw
                (
                    worldPos.XZ(),
                    headingOffset,
                    comp.renderSettings.vehicleIcon.spriteIndex,
                    Color.white
                );
            }
        }
    }
}
