/*
 * Shows one page sprite of an open book on a CanvasGroup and lets the local player flip pages with
 * the scroll inputs. Show(book) stores the book, jumps to a clamped page and switches the group's
 * alpha, raycast blocking, interactability, input hints and open sound, while Show(null) hides the
 * group, hides the hints and plays the close sound. PreviousPage, NextPage and ShowPage change
 * currentPageIndex and then call UpdatePageVisuals, which sets the sprite and the parent aspect
 * ratio.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEssentials;

namespace MiraRo.UI
{
    public class BookUI : MonoBehaviour
    {
        [SerializeField] private InputHintSet inputHints = new InputHintSet("book_ui");

        [SerializeField] private Image pageImage;

        BookContent openBook;
        int currentPageIndex;

        CanvasGroup canvasGroup;

        /// <summary>
        /// Uses BookContent's conversion to bool, so a null book counts as closed.
        /// </summary>
        public bool IsOpen => openBook;
        /// <summary>
        /// With PageCount 3 this is true only at index 0 or 1.
        /// </summary>
        public bool HasNextPage => openBook && currentPageIndex < openBook.PageCount - 1;
        public bool HasPreviousPage => openBook && currentPageIndex > 0;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        private void Update()
        {
            if (!IsOpen) return;

            // Scroll down moves forward and scroll up moves back; both are checked in the same
            // frame, so they can cancel out.
            if (Players.Player.LocalInstance.InputComponent.ScrollDownInput.performedThisFrame)
            {
                if (HasNextPage)
                    NextPage();
            }
            if (Players.Player.LocalInstance.InputComponent.ScrollUpInput.performedThisFrame)
            {
                if (HasPreviousPage)
                    PreviousPage();
            }
        }

        public void Show(BookContent book, int page = 0)
        {
            openBook = book;

            // ShowPage is only called when a book is given, because it warns and returns when no
            // book is open.
            if (book)
                ShowPage(page);

            canvasGroup.alpha = book ? 1 : 0;
            canvasGroup.blocksRaycasts = book;
            canvasGroup.interactable = book;

            if (book)
            {
                UserInterface.Instance?.Hints.Show(inputHints);
                Audio.PlayOneShot("event:/Shots/BookOpen");
            }
            else
            {
                UserInterface.Instance?.Hints.Hide(inputHints);
                Audio.PlayOneShot("event:/Shots/BookClose");
            }
        }

        public void PreviousPage()
        {
            if (!openBook)
            {
                Debug.LogWarning("No book is currently open.");
                return;
            }

            if (currentPageIndex > 0)
            {
                currentPageIndex--;
                UpdatePageVisuals();
                Audio.PlayOneShot("event:/Shots/BookPageFlip");
            }
        }

        public void NextPage()
        {
            if (!openBook)
            {
                Debug.LogWarning("No book is currently open.");
                return;
            }

            if (currentPageIndex < openBook.PageCount - 1)
            {
                currentPageIndex++;
                UpdatePageVisuals();
                Audio.PlayOneShot("event:/Shots/BookPageFlip");
            }
        }

        public void ShowPage(int page)
        {
            if (!openBook)
            {
                Debug.LogWarning("No book is currently open.");
                return;
            }

            // Out-of-range pages are clamped: in a 3-page book, page 5 becomes 2 and page -1
            // becomes 0.
            currentPageIndex = Mathf.Clamp(page, 0, openBook.PageCount - 1);
            UpdatePageVisuals();
        }

        private void UpdatePageVisuals()
        {
            pageImage.sprite = openBook ? openBook.GetPage(currentPageIndex) : null;
            // The image is turned off when there is no sprite, so an empty page does not draw as a
            // plain rectangle.
            pageImage.enabled = pageImage.sprite;

            // An 800x1200 page gives a ratio of about 0.667; without a sprite the ratio falls back
            // to 1.
            if (pageImage.TryGetComponentInParent(out AspectRatioFitter aspectRatioFitter))
                aspectRatioFitter.aspectRatio = pageImage.sprite ? pageImage.sprite.rect.width / pageImage.sprite.rect.height : 1;
        }
    }
}
