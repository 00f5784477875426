/*
 * Declares the obsolete path-network drawer interface and the solid, dashed or dotted line style
 * enum.
 */
namespace MiraRo.Graphics2D
{
    using System;
    using UnityEngine;
    using UnityEssentials;

    [Obsolete("Use map features instead")]
    public interface IPathNetworkDrawer
    {
        void DrawPathNetwork(MapGraphicsCompositor compositor);
    }
    public enum DashStyleType
    {
        Solid, Dashed, Dotted
    }
}
