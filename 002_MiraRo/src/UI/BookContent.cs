/*
 * A ScriptableObject asset, creatable from the Create menu, that holds an ordered array of page
 * sprites.
 */
using UnityEngine;

namespace MiraRo.UI
{
    [CreateAssetMenu(fileName = "Book Content", menuName = "Book Content")]
    public class BookContent : ScriptableObject
    {
        public Sprite[] pages;
        public int PageCount => pages.Length;

        /// <summary>
        /// Indexes the array directly, so an index outside 0 to PageCount - 1 throws.
        /// </summary>
        public Sprite GetPage(int index)
        {
            return pages[index];
        }
    }

}
