/*
 * Toggles the shared book UI with this book's content on primary input, closes it on secondary
 * input, and closes it when the book is dropped. The open state lives in
 * UserInterface.Instance.BookUI, not in the book itself.
 */
using UnityEngine;

namespace MiraRo {
    [RequireComponent(typeof(Rigidbody), typeof(Collider))]
    public class Book : Prop, IPropInteractions {
        [SerializeField] private UI.BookContent content;

        // Implement prop behaviours
        protected override void OnDrop(Players.PlayerInteractionModule holder) {
            if (UserInterface.Instance.BookUI.IsOpen) {
                UserInterface.Instance.CloseBook();
            }
        }

        public bool OnPrimaryInputPressed() { 
            // A press less than 0.1 s after pickup does nothing and returns false.
            if (HoldTime < 0.1f) return false;
            if (!UserInterface.Instance.BookUI.IsOpen) {
                // Missing content only logs a warning; OpenBook is still called with the null
                // content.
                if(!content) Debug.LogWarning("No book content assigned", this);
                UserInterface.Instance.OpenBook(content); 
            } else { 
                UserInterface.Instance.CloseBook(); 
            }
            return true;
        }
        public bool OnPrimaryInputReleased() { return false; }

        public bool OnSecondaryInputPressed() {
            if (UserInterface.Instance.BookUI.IsOpen) {
                UserInterface.Instance.CloseBook();
                return true;
            }
            return false;
        }
        public bool OnSecondaryInputReleased() { return false; }
        

        bool IPropInteractions.enabled => enabled;
    }
}
