/*
 * Enums for player collision sides, grounding state and input permission bits, plus 2D map marker,
 * shape and text renderer kinds.
 */
namespace MiraRo.Players {
	[System.Flags]
	public enum CollisionSide : byte {
		None = 0,
		Ground = 1 << 0,
		Side = 1 << 1,
		Top = 1 << 2
	}
	
	public enum PlayerGroundedStatus : byte {
		NotGrounded = 0,
		Grounded = 1,
		// The player is grounded, but has unstable feet (e.g. balancing on a steep slope)
		UnstableGrounded = 2
	}

	[System.Flags]
	public enum PlayerInteractionFlags : ushort {
		None =			0,
		All =			ushort.MaxValue,
		/// <summary>
		/// Move starts at bit 1, so bit 0 is unused; All sets every bit, including ones no member
		/// names.
		/// </summary>
		Move = 			1 << 1,
		LookHorizontal =1 << 2,
		LookVertical =	1 << 3,
		Look = 			LookHorizontal | LookVertical,
		Jump =			1 << 4,
		Run = 			1 << 5,
		Crouch =		1 << 6,
		Interact =		1 << 7,
	}
}

namespace MiraRo.Graphics2D {
    public enum MarkerType : byte {
		PathPoint, Vehicle, Checkpoint,
		Resource, Artifact,
		/// <summary>
		/// CustomShape sits at byte.MaxValue, apart from the sequential values.
		/// </summary>
		CustomShape = byte.MaxValue
	}

	public enum ShapeType {
		Square, Circle, Diamond,
		Polygon,
		Icon
	}

	public enum TextRendererType {
		MapText, BoldMapText, ScreenText,
		GaugeText, BoldGaugeText
	}
}
