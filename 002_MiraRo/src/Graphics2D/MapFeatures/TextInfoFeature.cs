/*
 * Writes up to three text readouts into the compositor's character grid: an eight-point compass
 * heading at top left, route progress and distance to the next target at top right, and an
 * autopilot indicator at bottom left. Each readout has its own flag, and all use the active path
 * colour made fully opaque.
 */
namespace MiraRo.Graphics2D.MapFeatures
{
    using System;
    using UnityEngine;
    using UnityEssentials;

    [Serializable]
    public class TextInfoFeature : MapFeature
    {
        public override string CustomName => "Text Info";
        public bool showHeading = false;
        public bool showPathInfo = false;
        public bool showAutopilotStatus = false;

        public override void OnDraw(WorldMapRenderer renderer, MapGraphicsCompositor comp, float deltaTime)
        {
            Color c = comp.renderSettings.activePathStyle.color.WithAlpha(1f);

            if (showHeading)
            {
                comp.TextGrid.SetCursorTo(TextAnchor.UpperLeft, 0, 0);
                // Repeat wraps the heading into 0 to 360, so -10 becomes 350. The branches then
                // split the circle into eight 45-degree sectors centred on the compass points: 350
                // and 10 both give N, and 30 gives NE.
                float heading = Mathf.Repeat(renderer.Vehicle.Heading, 360f);
                if (heading < 22.5f || heading >= 337.5f)
                {
                    comp.TextGrid.Write("N", c);
                }
                else if (heading >= 22.5f && heading < 67.5f)
                {
                    comp.TextGrid.Write("NE", c);
                }
                else if (heading >= 67.5f && heading < 112.5f)
                {
                    comp.TextGrid.Write("E", c);
                }
                else if (heading >= 112.5f && heading < 157.5f)
                {
                    comp.TextGrid.Write("SE", c);
                }
                else if (heading >= 157.5f && heading < 202.5f)
                {
                    comp.TextGrid.Write("S", c);
                }
                else if (heading >= 202.5f && heading < 247.5f)
                {
                    comp.TextGrid.Write("SW", c);
                }
                else if (heading >= 247.5f && heading < 292.5f)
                {
                    comp.TextGrid.Write("W", c);
                }
                else if (heading >= 292.5f && heading < 337.5f)
                {
                    comp.TextGrid.Write("NW", c);
                }
            }

            if (showPathInfo)
            {
                var navigationSystem = renderer.Vehicle.GetModule<NavigationSystem>();
                if (navigationSystem.HasLockedPath)
                {
                    comp.TextGrid.SetCursorTo(TextAnchor.UpperRight, 0, 0);
                    // The next target's index stands for the number of finished nodes; a negative
                    // result takes the "--/" branch.
                    int completedNodeCount = navigationSystem.LockedPath.IndexOf(navigationSystem.NextPathTarget);
                    int totalNodeCount = navigationSystem.LockedPath.NodeCount;
                    // Moves five columns left from the right edge, room for a five-character
                    // readout such as 03/07.
                    comp.TextGrid.MoveCursorPos(-5, 0);
                    if (completedNodeCount >= 0)
                    {
                        int completedNodeCount1Indx = completedNodeCount + 1; // Convert to 1-based index
                        // Pads to two digits: index 2 prints as 03, and a total of 7 below prints
                        // as 07.
                        if (completedNodeCount1Indx < 10) comp.TextGrid.WriteCharacter('0', c);
                        comp.TextGrid.Write(IntToString(completedNodeCount1Indx), c);
                        comp.TextGrid.WriteCharacter('/', c);
                    }
                    else
                    {
                        comp.TextGrid.Write("--/", c);
                    }
                    if (totalNodeCount < 10) comp.TextGrid.WriteCharacter('0', c);
                    comp.TextGrid.Write(IntToString(totalNodeCount), c);

                    if (navigationSystem.NextPathTarget)
                    {
                        int distanceTilTarget = Mathf.FloorToInt(WorldPos.Distance(navigationSystem.NextPathTarget.Position, renderer.Vehicle.transform.position));
                        // Digit count of the floored distance, capped at 4. The cursor then goes
                        // digits + 1 columns in from the right on row 1, so 250 reserves four
                        // columns for 250m.
                        int distanceTilTargetDigits = distanceTilTarget > 999 ? 4 : distanceTilTarget > 99 ? 3 : (distanceTilTarget > 9 ? 2 : 1);
                        comp.TextGrid.SetCursorTo(TextAnchor.UpperRight, distanceTilTargetDigits + 1, 1);
                        comp.TextGrid.Write(IntToString(distanceTilTarget), c);
                        comp.TextGrid.WriteCharacter('m', c);
                    }
                }
            }
            
            // && short-circuits, so the Autopilot module is looked up only when the flag is set.
            if(showAutopilotStatus && renderer.Vehicle.GetModule<Autopilot>().Engaged)
            {
                comp.TextGrid.SetCursorTo(TextAnchor.LowerLeft, 0, 0);
                comp.TextGrid.Write("AP ON", c);
            }
        }
    }
}
