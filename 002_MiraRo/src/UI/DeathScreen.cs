using MiraRo.Serialization;
using UnityEngine;

namespace MiraRo.UI
{
    /// <summary>
    /// Fades in once the local player has died and frees the cursor for its button, which loads
    /// the last save, or reloads the scene when there is none.
    /// </summary>
    [RequireComponent(typeof(MenuGroup))]
    public class DeathScreen : MonoBehaviour
    {
        private MenuGroup group;

        public bool IsShown => group.Visible;

        private void Awake()
        {
            group = GetComponent<MenuGroup>();
        }

        private void Start()
        {
            group.SetVisible(false, true);
        }

        public void Show()
        {
            group.SetVisible(true);
            // The request ends when this screen is destroyed with the scene.
            CursorLockController.AddUnlockRequest(this);
        }

        public void LoadLastSave()
        {
            SaveManager.LoadLastSaveOrReloadScene();
        }
    }
}
