/*
 * Draws navigation routes on the map in one of two modes. In locked-path mode it reads the
 * vehicle's NavigationSystem, marks each node and segment of the locked route as active or not by
 * comparing its index with the next target's index, and can add an arrow toward the next target;
 * with no route it draws a cross and a message. In discovered mode it draws every discovered node
 * and connection, flagging those on the locked path.
 */
namespace MiraRo.Graphics2D.MapFeatures
{
    using System;
    using UnityEngine;
    using UnityEssentials;
    using static MiraRo.Graphics2D.DashStyleType;

    [Serializable]
    public class NavigationPathsFeature : MapFeature
    {
        public Mode mode = Mode.DiscoveredPaths;
        public bool showMissingRouteError = true;
        [Range(0f, 0.5f)] public float nextNodeDirectionArrowDistance = 0.25f;
        public bool handleCompletedNodes = false;
        public bool showNextNodeDirection = false;

        public override void OnDraw(WorldMapRenderer renderer, MapGraphicsCompositor comp, float deltaTime)
        {
            if (mode == Mode.LockedNavPath)
            {
                var navigationSystem = renderer.Vehicle.GetModule<NavigationSystem>();
                if (navigationSystem.LockedPath != null && navigationSystem.LockedPath.IsValid)
                {
                    // With nextTargetIndex 2, markers 0 and 1 are inactive and 2 onward active,
                    // while segment 1 to 2 is already active because segments test against
                    // nextTargetIndex - 1. If IndexOf returns -1, every index passes both tests.
                    int nextTargetIndex = navigationSystem.LockedPath.IndexOf(navigationSystem.NextPathTarget);

                    // Stops one node short so LockedPath[i + 1] stays in range; the last node's
                    // marker is drawn after the loop.
                    for (int i = 0; i < navigationSystem.LockedPath.NodeCount - 1; i++)
                    {
                        if (navigationSystem.LockedPath[i] is CheckpointNode checkpointNode)
                        {
                            // Normal checkpoints pass 1 as the last WaypointMarker argument and
                            // every other checkpoint type passes 3; plain nodes use the call
                            // without it.
                            int checkpointindexIncrement = checkpointNode.checkpointType == CheckpointNode.CheckpointType.Normal ? 1 : 3;
                            comp.WaypointMarker(navigationSystem.LockedPath[i].Position.ToVector2(), i >= nextTargetIndex, false, null, null, checkpointindexIncrement);
                        }
                        else
                        {
                            comp.WaypointMarker(navigationSystem.LockedPath[i].Position.ToVector2(), i >= nextTargetIndex, false);
                        }

                        comp.WaypointPath(navigationSystem.LockedPath[i], navigationSystem.LockedPath[i + 1], i >= nextTargetIndex - 1, false);
                    }

                    // The end node is always drawn active and never with a checkpoint increment.
                    comp.WaypointMarker(navigationSystem.LockedPath.EndNode.Position.ToVector2(), true, false);

                    if (showNextNodeDirection && navigationSystem.NextPathTarget != null)
                    {
                        // Draw direction arrow
                        Vector2 vCenter = renderer.CenterPosition.XZ();
                        Vector2 vNextNodeDir = (navigationSystem.NextPathTarget.Position.ToVector2() - vCenter).normalized;
                        // Vector2.Angle gives an unsigned 0 to 180 degrees from up; negating it
                        // for negative x makes it signed, so a target due west gives -90 rather
                        // than 90.
                        float angle = Vector2.Angle(Vector2.up, vNextNodeDir);
                        if (vNextNodeDir.x < 0f) angle = -angle;    // clockwise or counterclockwise angle
                        angle -= renderer.Rotation; // adjust for map rotation
                        comp.Matrix = Matrix4x4.Rotate(Quaternion.Euler(0f, angle, 0f));
                        float dist = nextNodeDirectionArrowDistance;
                        comp.Color = comp.renderSettings.activePathStyle.color;
                        // Three lines form a small triangle: a 0.04-wide base 0.02 below the tip
                        // and two sides meeting at (0, dist).
                        comp.Lines.Draw(new Vector2(-0.02f, dist - 0.02f), new Vector2(0.02f, dist - 0.02f));
                        comp.Lines.Draw(new Vector2(-0.02f, dist - 0.02f), new Vector2(0f, dist));
                        comp.Lines.Draw(new Vector2(0.02f, dist - 0.02f), new Vector2(0f, dist));
                    }
                }

                // Only a null path reaches this branch; a path that exists but is not valid draws
                // nothing.
                if(navigationSystem.LockedPath == null && showMissingRouteError)
                {
                    comp.Color = comp.renderSettings.activePathStyle.color;
                    comp.Matrix = Matrix4x4.identity;
                    comp.Lines.Draw(new Vector2(-0.15f, -0.15f), new Vector2(0.15f, 0.15f));
                    comp.Lines.Draw(new Vector2(-0.15f, 0.15f), new Vector2(0.15f, -0.15f));

                    comp.TextGrid.SetCursorTo(TextAnchor.UpperCenter, 0, 1);                  
                    comp.TextGrid.WriteCentered("NO ROUTE SET", comp.Color);
                }
            }
            else if (mode == Mode.DiscoveredPaths)
            {
                var navigationSystem = renderer.Vehicle.GetModule<NavigationSystem>();
                foreach (PathNode node in navigationSystem.DiscoveredNodes)
                {
                    // ?? false turns a null LockedPath into false, so with no route every node and
                    // connection is drawn inactive.
                    bool lockedPathContainsNode = navigationSystem.LockedPath?.ContainsNode(node) ?? false;
                    comp.WaypointMarker(node.Position.ToVector2(), lockedPathContainsNode, false);
                }
                foreach (PathConnection connection in navigationSystem.DiscoveredConnections)
                {
                    bool lockedPathContainsConnection = navigationSystem.LockedPath?.ContainsConnection(connection) ?? false;
                    comp.WaypointPath(connection, lockedPathContainsConnection, false);
                }
            }
            else
            {
                // Any other mode value, EntireNetwork included, draws no paths, only this text.
                comp.TextGrid.SetCursorTo(TextAnchor.UpperCenter, 0, 1);
                comp.TextGrid.WriteCentered("MODE NOT IMPL", comp.Color);
            }        
        }

        public enum Mode
        {
            LockedNavPath,
            DiscoveredPaths,
            /// <summary>
            /// Unity stores enum fields as their integer, so renumbering these members changes
            /// which mode saved settings select.
            /// </summary>
            EntireNetwork = 9
        }
    }
}
