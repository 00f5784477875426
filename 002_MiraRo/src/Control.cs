/*
 * An abstract base for scene controls that players hover over and press, built on a value
 * provider. The hover and interaction callbacks record the current player. While either is set,
 * LateUpdate outlines the chosen renderers every frame. Subclasses react through OnInteractStart
 * and OnInteractEnd. The control's analog value is saved under "value" and written back on load.
 */
using System;
using UnityEngine;
using UnityEssentials;
using Object = UnityEngine.Object;
using MiraRo.Players;
using MiraRo.Serialization;
using TMPro;

namespace MiraRo
{
	/// <summary>
	/// Clicking a child object in the Scene view selects this object instead.
	/// </summary>
	[SelectionBase]
	public abstract class Control : ValueProvider, IInteractive, IInteractionBase, IHover, ISerializable
	{
		[SerializeField] protected Renderer[] renderersToOutline;
		[SerializeField] protected Transform handPosition;
		[SerializeField] TMP_Text descriptionText;
		[SerializeField] bool descriptionFromObjectName;
		[SerializeField] [ShowIf(nameof(descriptionFromObjectName), false)] string description;
		[SerializeField] protected bool isActive = true;

		public enum AllowedCameraAxes { None, Horizontal, Vertical, Both }
		public virtual bool SerializationEnabled => true;
		public virtual InteractionType GetAvailableInteraction(CanInteractCheckEventArgs args) => InteractionType.Press;
		public virtual PlayerInteractionFlags HoldInteractionFlags => PlayerInteractionFlags.All;
		public virtual string InteractionDescription => "Interact";
		bool IInteractionBase.enabled => enabled;
		Transform IInteractionBase.transform => transform;
		GameObject IInteractionBase.gameObject => gameObject;

		protected Player hoveringPlayer;
		protected Player interactingPlayer;

		public bool GetHandPlacement(out Vector3 position, out Quaternion rotation)
		{
			// With no hand transform assigned, the method returns false with a zero position and
			// identity rotation.
			if (!handPosition)
			{
				position = Vector3.zero;
				rotation = Quaternion.identity;
				return false;
			}

			position = handPosition.position;
			rotation = handPosition.rotation;
			return true;
		}

		public void InteractStart(PlayerInteractEventArgs e)
		{
			// Only press interactions record the player and call OnInteractStart.
			if (e.type != InteractionType.Press)
				return;

			interactingPlayer = e.player;
			OnInteractStart();
		}

		public void InteractEnd(Player player)
		{
			interactingPlayer = null;
			OnInteractEnd();
		}

		public void BeginHover(PlayerInteractEventArgs e) => hoveringPlayer = e.player;
		public void EndHover(Player player) => hoveringPlayer = null;
		protected virtual void OnInteractStart() {}
		protected virtual void OnInteractEnd() {}

		protected virtual void Awake()
		{
			// An unassigned or empty array falls back to every Renderer on this object and its
			// children.
			if (renderersToOutline == null || renderersToOutline.Length == 0)
				renderersToOutline = GetComponentsInChildren<Renderer>();
		}

		protected virtual void LateUpdate()
		{
			// Outlines are drawn again each frame, so they stop once both players are cleared.
			if (hoveringPlayer != null || interactingPlayer != null)
				RenderOutlines();
		}

		protected void RenderOutlines() =>
			OutlineRenderer.Render(renderersToOutline);

		protected void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.white;
			if (handPosition)
			{
				ExtraGizmos.DrawWireSphere(handPosition.position, 0.02f, 4, false);
				ExtraGizmos.DrawAxes(handPosition.position, handPosition.rotation, 0.2f);
			}
		}

		protected virtual void OnValidate()
		{
			// Runs in the editor when inspector values change, so the label shows either the
			// object name or the typed description.
			if (descriptionText)
				descriptionText.text = descriptionFromObjectName ? name : description;
		}

		public void Save(DataContainer data)
		{
			data.Add("value", ReadValue().Analog);
		}

		public void Load(DataContainer data)
		{
			// If WriteValue rejects the stored float, the load only logs a warning with this
			// object as context.
			if (!WriteValue(data.Get<float>("value")))
				Debug.LogWarning($"Could not write saved ControlValue to " + GetType().Name, this);
		}
    }
}
