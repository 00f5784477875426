/*
 * Plays a menu-select one-shot when the Button on the same object is clicked and a hover one-shot
 * when the pointer enters it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MiraRo
{
    public class UIButtonSounds : MonoBehaviour, IPointerEnterHandler
    {
        private UnityEngine.UI.Button button;

        private void Awake()
        {
            // The Button must be on the same GameObject. The click listener is added once here.
            button = GetComponent<UnityEngine.UI.Button>();
            button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            Audio.PlayOneShot("event:/Shots/menu/MenuSelect");
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Audio.PlayOneShot("event:/Shots/menu/MenuHover");
        }
    }
}
