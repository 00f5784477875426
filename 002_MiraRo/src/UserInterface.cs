using MiraRo.UI;
using UnityEngine;

namespace MiraRo
{
    /// <summary>
    /// The in-game interface of the world scene: the key hints, the book reader and the death
    /// screen, under one CanvasGroup that Visible shows or hides as a whole.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class UserInterface : MonoBehaviour
    {
        [SerializeField] private InputHintsUI hints;
        [SerializeField] private BookUI bookUI;
        [SerializeField] private DeathScreen deathScreen;

        private CanvasGroup canvasGroup;
        private bool visible = true;

        /// <summary>
        /// Cleared when the interface is destroyed with its scene, so callers using ?. skip it.
        /// </summary>
        public static UserInterface Instance { get; private set; }

        public InputHintsUI Hints => hints;
        public BookUI BookUI => bookUI;
        public DeathScreen DeathScreen => deathScreen;

        /// <summary>
        /// Hiding only makes the whole interface transparent; every part keeps its own state and
        /// shows again as it was.
        /// </summary>
        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                canvasGroup.alpha = value ? 1 : 0;
            }
        }

        /// <summary>
        /// True while the book reader or the death screen is open.
        /// </summary>
        public bool AnyInterfaceOpen => bookUI.IsOpen || deathScreen.IsShown;

        /// <summary>
        /// Only the death screen takes the player's controls away. An open book does not, since the
        /// interact and secondary inputs that close it must still reach the held book.
        /// </summary>
        public bool BlockGameInputs => deathScreen.IsShown;

        private void Awake()
        {
            Instance = this;
            canvasGroup = GetComponent<CanvasGroup>();
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public void OpenBook(BookContent content)
        {
            bookUI.Show(content);
        }

        public void CloseBook()
        {
            bookUI.Show(null);
        }
    }
}
